/*
 * Extends SweetFlora with growth scaling, a blend shape that hides saplings and dying trees,
 * seasonal leaf colour for leafy trees, snow cover and occasional rustle sounds. Unlike
 * SweetPlant, the base data is written first and the tree's version and fields come after it, and
 * Deserialize mirrors that order. Leafy trees listen for season changes, which set a target colour
 * that Update moves the current colour toward.
 */
using UnityEngine;
using System;
using System.IO;

public class SweetTree : SweetFlora
{
   const uint treeSaveVersion = 1;

   [DoNotSerialize]
   public TreeBreed Breed;

   [DoNotSerialize]
   public SkinnedMeshRenderer Tree;

   [DoNotSerialize]
   public AnimationCurve LeafCurve;

   Vector3 m_leafyInitialScale = new Vector3(0.05f, 0.1f, 0.05f);
   Vector3 m_leafyHalfgrownScale = new Vector3(0.5f, 0.65f, 0.5f);
   
   [SerializeThis]
   float m_currentLeafColor;

   [SerializeThis]
   float m_targetLeafColor;

   float m_rustleTimer;

   [SerializeThis]
   float m_snowAccum;
   float m_maxSnowAccum;
   
   /// <summary>
   /// This field is static and shared by all trees, so rustles from different trees come at least
   /// five real seconds apart.
   /// </summary>
   static float s_lastRustle = 0;
   
   public override void Serialize(BinaryWriter writer)
   {
      base.Serialize(writer);

      writer.Write(treeSaveVersion);

      writer.Write(m_currentLeafColor);
      writer.Write(m_targetLeafColor);
      writer.Write(m_snowAccum);
   }
   
   public override void Deserialize(BinaryReader reader)
   {
      base.Deserialize(reader);

      uint version = reader.ReadUInt32();

      m_currentLeafColor = reader.ReadSingle();
      m_targetLeafColor = reader.ReadSingle();
      m_snowAccum = reader.ReadSingle();
   }
   
   protected override void Start()
   {
      base.Start();

      if (MountainSound.instance)
      {
         // This is an integer range, so the first rustle comes 5 to 119 seconds in. Without
         // MountainSound the timer stays 0 and rustling never starts.
         m_rustleTimer = UnityEngine.Random.Range(5, 120);
      }
      
      switch (Breed)
      {
         case TreeBreed.Evergreen:
            {
               // Sets the snow cap per breed. Any other breed keeps 0, so its snow is always
               // clamped to 0.
               m_maxSnowAccum = 1.4f;
               break;
            }
         case TreeBreed.Leafy:
            {
               m_maxSnowAccum = 1.3f;
               EventManager.instance.AddListener<SeasonChanged>(HandleSeasonChanged);
               break;
            }
      }
      

      if (SaveGame.IsLoading)
      {
         return;
      }

      m_currentLeafColor = 1;
      m_targetLeafColor = UnityEngine.Random.Range(0.98f, 0.95f);
      
      if (Breed == TreeBreed.Leafy)
      {
         scale = m_leafyInitialScale;
      }
      
      // One immediate Update applies scale, blend shapes and colour before the first frame.
      Update();
   }
   
   private void HandleSeasonChanged (SeasonChanged evt)
   {
      switch (evt.current)
      {
         case Season.Spring:
            {
               m_targetLeafColor = UnityEngine.Random.Range(0.98f, 0.95f);
               // Spring pushes the current colour to 1.2 so it settles down to the target. The
               // other seasons only move the target.
               m_currentLeafColor = 1.2f;
               break;
            }
         case Season.Summer:
            {
               m_targetLeafColor = UnityEngine.Random.Range(0.95f, 0.90f);
               break;
            }
         case Season.Autumn:
            {
               m_targetLeafColor = UnityEngine.Random.Range(0.7f, 0.65f);
               break;
            }
         case Season.Winter:
            {
               m_targetLeafColor = 0.3f;
               break;
            }
      }
   }
   
   protected override void SetupMaterial (Material material)
   {
      base.SetupMaterial(material);
      material.SetFloat("_SnowAccum", m_snowAccum);
   }

   protected override void Update()
   {
      base.Update();
      
      if (m_rustleTimer > 0)
      {
         m_rustleTimer -= Time.deltaTime;
         // When the timer expires, a new delay is drawn. If any tree rustled less than five
         // seconds ago, this tree just waits. Leafy trees stay silent in Winter but still add the
         // clip length to the delay.
         if (m_rustleTimer <= 0)
         {
            if (Time.realtimeSinceStartup - s_lastRustle >= 5)
            {
               m_rustleTimer = UnityEngine.Random.Range(15, 120);
               if (MountainSound.instance.ambience)
               {
                  AudioClip clip = CoolStuff.Any(MountainSound.instance.TreeRustles);
                  if (Breed != TreeBreed.Leafy || Seasons.instance.current != Season.Winter)
                  {
                      audio.PlayOneShot(clip);
                      s_lastRustle = Time.realtimeSinceStartup;
                  }
                  m_rustleTimer += clip.length;
               }
            }
            else
            {
               m_rustleTimer = UnityEngine.Random.Range(15, 120);
            }
         }
      }
      
      if (growthProgress < 0.5f)
      {
         scale = CoolStuff.Lerp(m_leafyInitialScale, m_leafyHalfgrownScale, growthProgress * 2);
      }
      else
      {
         scale = CoolStuff.Lerp(m_leafyHalfgrownScale, Vector3.one, (growthProgress - 0.5f) * 2);
      }
      
      // p1 falls from 100 to 0 over the first 10% of growth, so a growth of 0.05 gives 50. p2
      // rises from 0 to 100 over the second half of death. The tree is hidden once the larger of
      // the two reaches 100.
      var p1 = Mathf.Clamp(CoolStuff.Map(growthProgress, 0, 0.1f, 100, 0), 0, 100);
      var p2 = Mathf.Clamp(CoolStuff.Map(deathProgress, 0.5f, 1, 0, 100), 0, 100);
      var progress = Mathf.Max(p1, p2);
      
      Tree.enabled = progress < 100;
      
      switch (Breed)
      {
         case TreeBreed.Leafy:
            {
               // The colour freezes while a snowy tree is in Winter unless snowPlague is on.
               // Otherwise it moves 0.015 per scaled second toward the target.
               if (m_snowAccum == 0 || Seasons.instance.current != Season.Winter || Weather.instance.snowPlague)
               {
                  m_currentLeafColor = Mathf.MoveTowards(
                     m_currentLeafColor,
                     m_targetLeafColor,
                     0.015f * Time.deltaTime * Music.timeScale);
               }
               
               if (Seasons.instance.current == Season.Autumn)
               {
                  // In Autumn the target itself keeps falling slowly.
                  m_targetLeafColor -= 0.0001f * Time.deltaTime * Music.timeScale;
               }
                     
               var leavesPercentage = LeafCurve.Evaluate(m_currentLeafColor) * 50;
               
               Tree.SetBlendShapeWeight(0, Mathf.Max(progress, leavesPercentage));
               // The texture offset is clamped, so the spring value of 1.2 shows as 1.
               Tree.material.mainTextureOffset = new Vector2(0, Mathf.Clamp01(m_currentLeafColor));
               break;
            }
         case TreeBreed.Evergreen:
            Tree.SetBlendShapeWeight(0, progress);
            break;
      }

      if (Weather.instance.isSnowing)
      {
         // Uses the same build and melt rates as plants, capped by the breed's maximum.
         m_snowAccum = Mathf.Clamp(m_snowAccum + (0.05f * Time.deltaTime * Music.timeScale), 0, m_maxSnowAccum);
      }
      else if (m_snowAccum > 0)
      {
         if (position.y < MountainMeshMangler.instance.snowLine - 50 || Seasons.instance.current != Season.Winter)
         {
            m_snowAccum = Mathf.Clamp(m_snowAccum - (0.1f * Time.deltaTime * Music.timeScale), 0, m_maxSnowAccum);
         }
      }
      
      Tree.material.SetFloat("_SnowAccum", m_snowAccum);
   }
}
