/*
 * Grows a rock from zero up to its stored scale. Rocks on the mountain top also track snow cover
 * and pass it to the material. Serialize and Deserialize share one field order, and loading
 * registers the rock with FloraManager.
 */
using UnityEngine;
using System.IO;

public class SweetRock : MonoBehaviour
{
    const uint rockSaveVersion = 1;
    
    public Vector3 scale;

   [SerializeThis]
   Vector2 gridLoc;

   [DoNotSerialize]
   public Vector2 gridLocation
   {
      get {return gridLoc;}
      // Setting the location through this property marks the rock as on top of the mountain.
      // Deserialize writes gridLoc directly, so the saved flag is kept.
      set 
      {
         gridLoc = value;
         onTopOfMountain = true;
      }
   }
   
   [SerializeThis]
   public bool onTopOfMountain;
   
   [SerializeThis]
   float snowAccum;
   
   Transform m_transform;
   Renderer m_renderer;
   Transform m_rockTransform;
    Lerper m_scaleLerp = new Lerper(EasingType.ExpoEaseOut);
   
   TextureQualityHandler qualityHandler;
   
   void Start()
   {
        m_scaleLerp.Begin(0, 1, 1);
      m_transform = transform;
      m_renderer = GetComponentInChildren<Renderer>();
      m_rockTransform = m_renderer.transform;
      
      // The prefab's child scale becomes the target unless the rock is loading or a scale is
      // already set. The child is then zeroed, and Update grows it back.
      if (!SaveGame.IsLoading && scale == Vector3.zero)
      {
          scale = m_rockTransform.localScale;
      }
      m_rockTransform.localScale = Vector3.zero;

      qualityHandler = new TextureQualityHandler(m_renderer, "Rocks/");
      
      // The flag is read only here, so a rock that becomes mountain-top later never gets this
      // callback.
      if (onTopOfMountain)
      {
          qualityHandler.OnChanged += (Material mat) => {
              mat.SetFloat("_SnowAccum", snowAccum);
          };
      }
      
      qualityHandler.LoadMaterial();
   }
   
   #region serialization

   public void Serialize(BinaryWriter writer)
   {
      writer.Write(rockSaveVersion);
      
      writer.Write(gridLoc);
      writer.Write(onTopOfMountain);
      writer.Write(snowAccum);
      writer.Write(scale);
      if (scale == Vector3.zero)
      {
          Debug.LogWarning("Saving rock " + name + " with scale of 0, which is probably wrong!");
      }
      
      writer.Write(transform.localPosition);
      writer.Write(transform.localRotation);
   }

   public void Deserialize(BinaryReader reader)
   {
        var version = reader.ReadUInt32();

        gridLoc = reader.ReadVector2();
        onTopOfMountain = reader.ReadBoolean();
        snowAccum = reader.ReadSingle();
        scale = reader.ReadVector3();
        // Registers with FloraManager between the stored fields and the transform values; the read
        // order must still match Serialize.
        OnDeserialized();
        
        transform.localPosition = reader.ReadVector3();
        transform.localRotation = reader.ReadQuaternion();
   }
   
   void OnDeserialized()
   {
      FloraManager.instance.AddRock(this);
   }
   #endregion

    void Update()
    {
        if (!m_scaleLerp.done)
        {
            m_scaleLerp.Update();
            // The child scale follows the lerp only while it runs and is left alone afterwards.
            m_rockTransform.localScale = scale * m_scaleLerp.value;
        }
        

      if (onTopOfMountain)
      {
         if (Weather.instance.isSnowing)
         {
            // Uses the same snow rates as plants: 0.05 to build and 0.1 to melt per scaled second,
            // capped at 1.2.
            snowAccum = Mathf.Clamp(snowAccum + (0.05f * Time.deltaTime * Music.timeScale), 0, 1.2f);
         }
         else if (snowAccum > 0)
         {
            if (m_transform.position.y < MountainMeshMangler.instance.snowLine - 50 || Seasons.instance.current != Season.Winter)
            {
               snowAccum = Mathf.Clamp(snowAccum - (0.1f * Time.deltaTime * Music.timeScale), 0, 1.2f);
            }
         }
         
         m_renderer.material.SetFloat("_SnowAccum", snowAccum);
      }
   }
}
