/*
 * Adds clumped copies, piecewise growth scaling, blend-shape growth and death, and snow build-up
 * to SweetFlora. The plant's version number and snow amount are written ahead of the base data,
 * and Deserialize reads them back in that same order.
 */
using UnityEngine;
using System.IO;
using System;

public class SweetPlant : SweetFlora
{
   const uint plantSaveVersion = 1;
   [SerializeThis] float m_snowAccum;
   
   [DoNotSerialize]
   public PlantBreed Breed;
   
   [DoNotSerialize]
   public int MinClump;
   
   [DoNotSerialize]
   public int MaxClump;
   
   [DoNotSerialize]
   public float MinClumpAngle;
   
   [DoNotSerialize]
   public float MaxClumpAngle;
   
   Vector3 m_initialScale = new Vector3(0.05f, 0.1f, 0.05f);
   Vector3 m_halfgrownScale = new Vector3(0.5f, 0.65f, 0.5f);
   
   public override void Serialize(BinaryWriter writer)
   {
      writer.Write(plantSaveVersion);
      
      writer.Write(m_snowAccum);
      
      base.Serialize(writer);
   }
   
   public override void Deserialize(BinaryReader reader)
   {
      var version = reader.ReadUInt32();
      
      m_snowAccum = reader.ReadSingle();
      
      base.Deserialize(reader);
   }
   
   protected override void Start()
   {
        // Clones the first skinned renderer MinClump to MaxClump-1 times, since integer
        // Random.Range excludes the upper bound. Each clone is turned a further random step around
        // Y. This runs before base.Start, so a fresh plant's GetRenderers also collects the
        // clones.
        if (MinClump > 0)
        {
            var parent = GetComponentInChildren<SkinnedMeshRenderer>();
            
            int count = UnityEngine.Random.Range(MinClump, MaxClump);
            float angle = UnityEngine.Random.Range(MinClumpAngle, MaxClumpAngle);
            for (int i = 0; i < count; i++)
            {
                var rotation = Quaternion.AngleAxis(angle, Vector3.up);
                var child = Instantiate(parent, transform.position, rotation) as SkinnedMeshRenderer;
                child.transform.parent = transform;
                angle += UnityEngine.Random.Range(MinClumpAngle, MaxClumpAngle);
            }
        }
        
        base.Start();
        
      if (SaveGame.IsLoading)
      {
         return;
      }
      
      // One immediate Update shows the starting scale and blend shapes before the first frame.
      Update();
   }
   
   protected override void Update()
   {
        base.Update();
        // Growth below 0.5 scales from the initial size to the half-grown size, and the rest
        // scales up to full size. A growth of 0.25 lands halfway to half-grown.
        if (growthProgress < 0.5f)
        {
            scale = CoolStuff.Lerp(m_initialScale, m_halfgrownScale, growthProgress * 2);
        }
        else
        {
            scale = CoolStuff.Lerp(m_halfgrownScale, Vector3.one, (growthProgress - 0.5f) * 2);
        }

        if (Weather.instance.isSnowing)
        {
           // Snow builds at 0.05 per scaled second up to 1.2. It melts at 0.1 only below the snow
           // line margin or outside Winter, so plants high up keep their snow through Winter.
           m_snowAccum = Mathf.Clamp(m_snowAccum + (0.05f * Time.deltaTime * Music.timeScale), 0, 1.2f);
        }
        else if (m_snowAccum > 0)
        {
           if (position.y < MountainMeshMangler.instance.snowLine - 50 || Seasons.instance.current != Season.Winter)
           {
              m_snowAccum = Mathf.Clamp(m_snowAccum - (0.1f * Time.deltaTime * Music.timeScale), 0, 1.2f);
           }
        }
        
        foreach (var renderer in renderers)
        {
            if (renderer is SkinnedMeshRenderer)
            {
                SkinnedMeshRenderer rend = renderer as SkinnedMeshRenderer;
                var grow = 100 - 100 * growthProgress;
                rend.SetBlendShapeWeight(0, grow);
                // The death blend shape reaches its full 100 when deathProgress is 0.5.
                var death = Mathf.Clamp(deathProgress * 200, 0, 100);
                rend.SetBlendShapeWeight(1, death);
            }
            
            renderer.material.SetFloat("_SnowAccum", m_snowAccum);
        }
   }
}
