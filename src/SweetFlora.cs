/*
 * Drives flora through growth, old age and death from the season clock, and saves or restores that
 * state in binary. Start picks a random lifespan and back-dates the birth time. Update turns
 * elapsed season time into currentAge, which growthProgress and deathProgress map to 0..1 for
 * subclasses to shape the mesh. Die starts a separate death lerp that deathProgress combines with
 * age. After loading, PostLoad re-registers with FloraManager and restarts the age lerp, so the
 * flora regrows to its saved age.
 */
using UnityEngine;
using System.IO;
using System;

public class SweetFlora : MonoBehaviour
{
#region serialization
   /// <summary>
   /// Written first by Serialize, and Deserialize compares it against 1 to decide whether to skip a
   /// trailing lerper.
   /// </summary>
   const uint floraSaveVersion = 2;
   [SerializeThis] public float m_birthDate;
   
   [DoNotSerialize]
   public float StartingAge;
   
   Transform m_transform;
   Renderer[] m_renderers;
   
   public Vector2 gridLocation;
   public float currentAge;
   public float lifeSpan;
   [DoNotSerialize] public float MaxLifetimeInCycles = 3;
   
   [SerializeThis]
   Lerper m_deathLerp = new Lerper();
   
   [SerializeThis] public float hueVariation;
   [SerializeThis] public float valueVariation;
   
   TextureQualityHandler[] m_qualityHandlers = null;
   
   [SerializeThis]
    Lerper m_ageLerp = new Lerper(EasingType.ExpoEaseOut);
   
   [DoNotSerialize]
   public float growthProgress
   {
      // Maps age over the first 90% of lifeSpan to 0..1 and then eases it. With lifeSpan 3, an age
      // of 1.35 gives a raw 0.5 before easing, and any age past 2.7 gives 1.
      get {return Easing.Expo.easeOut(Mathf.Clamp01(CoolStuff.Map(currentAge, 0, lifeSpan * 0.9f, 0, 1))
                                , 0, 1, 1);}
   }
   
   [DoNotSerialize]
   public float deathProgress
   {
      get
      {
         // Age-based death covers the last 10% of lifeSpan, so with lifeSpan 3 an age of 2.85
         // gives 0.5. Taking the max with m_deathLerp lets Die() start death at any age.
         float p1 = Mathf.Clamp01(CoolStuff.Map(currentAge, lifeSpan * 0.9f, lifeSpan, 0, 1));
         float p2 = m_deathLerp.value;
         return Mathf.Max(p1, p2);
      }
   }
   
   [DoNotSerialize]
   public bool isAlive
   {
      get {return deathProgress == 0;}
   }
   [DoNotSerialize]
   public bool isDead
   {
      get {return deathProgress >= 0.99f;}
   }
   
   [DoNotSerialize]
   public Vector3 position
   {
      get
      {
            if (!m_transform)
            {
                m_transform = transform;
            }
            return m_transform.position;
      }
   }
   
   [DoNotSerialize]
   public Vector3 scale
   {
      get
      {
            if (!m_transform)
            {
                m_transform = transform;
            }
            return m_transform.localScale;
      }
      set
      {
            if (!m_transform)
            {
                m_transform = transform;
            }
            m_transform.localScale = value;
      }
   }
   
   public void Die()
   {
        m_deathLerp.Begin(0, 1, 1);
   }
   
   protected Renderer[] renderers
   {
      get { return m_renderers; }
   }
   
   protected virtual void Start()
   {
        m_transform = transform;
        scale = Vector3.zero;
        
        // Loaded flora gets its lifespan, age and renderers from Deserialize, so the random setup
        // below is skipped.
        if (SaveGame.IsLoading)
        {
           return;
        }
        
        GetRenderers();
        
        // With MaxLifetimeInCycles 3, the lifespan falls between 2.25 and 3.
        lifeSpan = UnityEngine.Random.Range(MaxLifetimeInCycles * 0.75f, MaxLifetimeInCycles);
        if (StartingAge > 0)
        {
            m_ageLerp.Begin(0, 1, 4);
        }
        else
        {
            currentAge = (lifeSpan * StartingAge);
        }
       // Back-dates birth so that StartingAge is the fraction of the lifespan already lived. For
       // example, time 10, lifeSpan 3 and StartingAge 0.5 give a birth date of 8.5.
       m_birthDate = Seasons.instance.time - lifeSpan * StartingAge;
   }
   
   public virtual void Serialize(BinaryWriter writer)
   {
      writer.Write(floraSaveVersion);
      
      writer.Write(m_birthDate);
      writer.Write(gridLocation);
      writer.Write(currentAge);
      writer.Write(lifeSpan);
      writer.Write(hueVariation);
      writer.Write(valueVariation);
      writer.Write(transform.localPosition);
      writer.Write(transform.localScale);
      writer.Write(transform.localRotation);
      writer.WriteLerper(m_deathLerp);
   }
   
   public virtual void Deserialize(BinaryReader reader)
   {
       uint version = reader.ReadUInt32();
       
       m_birthDate = reader.ReadSingle();
       gridLocation = reader.ReadVector2();
       currentAge = reader.ReadSingle();
       lifeSpan = reader.ReadSingle();
       hueVariation = reader.ReadSingle();
       valueVariation = reader.ReadSingle();
       
       // PostLoad must run after currentAge is read, because it checks and resets that value.
       PostLoad();
       
       transform.localPosition = reader.ReadVector3();
       transform.localScale = reader.ReadVector3();
       transform.localRotation = reader.ReadQuaternion();
       m_deathLerp = reader.ReadLerper();
       
       if (version == 1)
       {
           //get & discard saved ageLerp
           reader.ReadLerper();
       }
   }
#endregion

   private void GetRenderers()
   {
      m_renderers = GetComponentsInChildren<Renderer>();
      // Keeps one quality handler per renderer, index-aligned with m_renderers. Each handler's
      // OnChanged runs SetupMaterial, so the hue and value variation reach the materials it
      // supplies.
      m_qualityHandlers = new TextureQualityHandler[m_renderers.Length];
      for (int i = 0; i < m_qualityHandlers.Length; i++)
      {
         m_qualityHandlers[i] = new TextureQualityHandler(m_renderers[i], "FloraMaterials/");
         m_qualityHandlers[i].OnChanged += (Material mat) => {
            SetupMaterial(mat);
         };
         m_qualityHandlers[i].LoadMaterial();
         m_renderers[i].receiveShadows = true;
      }
   }
   
   void OnDeserialized()
   {
        // Fresh lerps replace the deserialized ones. Only whether the saved death had started is
        // kept, and if it had, Die() replays it from the start.
        m_ageLerp = new Lerper(EasingType.ExpoEaseOut);
        var deathLerp = m_deathLerp.value;
        m_deathLerp = new Lerper();
        if (deathLerp > 0)
        {
            Die();
        }
        PostLoad();
   }
   
   private void PostLoad()
   {
        GetRenderers();
        
      FloraManager.instance.AddFlora(this);
      
      // Zeroing the age and restarting the lerp makes Update ramp currentAge up to the elapsed
      // time instead of jumping straight to it.
      if (currentAge > 0)
      {
        m_ageLerp.Begin(0, 1, 4);
        currentAge = 0;
      }
   }
   
   protected virtual void SetupMaterial(Material material)
   {
        Holor holor = new Holor(material.color);
        
        // Hue wraps at 360, so 350 plus a variation of 20 gives 10.
        holor.h = (holor.h + hueVariation) % 360;
        holor.v = Mathf.Clamp01(holor.v + valueVariation);
        
        material.color = holor.toRGB();
   }
   
   protected virtual void Update()
   {
        
        if (m_ageLerp.done)
        {
            currentAge = Seasons.instance.time - m_birthDate;
        }
        else
        {
            m_ageLerp.Update();
            var targetAge = Seasons.instance.time - m_birthDate;
            // While the lerp runs, age is the elapsed time scaled by the lerp value: 0.5 of an
            // elapsed 2 gives an age of 1.
            currentAge = targetAge * m_ageLerp.value;
        }
        
        m_deathLerp.Update();
        // Renderers are hidden once age reaches lifeSpan or the death lerp reaches 1, and turned
        // back on every other frame.
        if (currentAge >= lifeSpan || m_deathLerp.value >= 1)
        {
            foreach (var renderer in m_renderers)
            {
                renderer.enabled = false;
            }
        }
        else
        {
           foreach (var renderer in m_renderers)
           {
                    renderer.enabled = true;
           }
        }
   }
}
