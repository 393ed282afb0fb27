/*
 * Shows the latest cover art action on a clickable label and undoes actions newest first. Start
 * subscribes to CoverArtActionTaken, pushes each action onto a stack and shows its description in
 * white. A click pops and undoes the top action, then shows the description of the action now on
 * top, or greys out with "None" once the stack is empty. Both paths restart a scale bounce, which
 * Update applies each frame until it is done.
 */
using UnityEngine;
using System.Collections.Generic;


public class CoverArtActionTaken : IEvent
{
  public CoverArtActionTaken (CoverArtAction caa)
  {
    action = caa;
  }
  
  public CoverArtAction action { get; private set; }
}

public class CoverArtActionHistory : MonoBehaviour
{
  Stack<CoverArtAction> m_history = new Stack<CoverArtAction> ();
  Lerper m_bounce = new Lerper (EasingType.ExpoEaseOut);
  
  void Start ()
  {
    SetColor (Color.gray);
    SetText ("None");

    // Wait for event
    EventManager.instance.AddListener<CoverArtActionTaken> ((CoverArtActionTaken evt) => {
      m_history.Push (evt.action);

      SetColor (Color.white);
      SetText (evt.action.Description());
      m_bounce.Begin (1.1f, 1f, 0.5f);
    });
  }

  void SetColor (Color c)
  {
    CoolStuff.SetColor (renderer, c);
  }

  void SetText (string text)
  {
    GetComponent<DynamicText> ().text = text;
  }

  void Update ()
  {
    if (!m_bounce.done) {
      m_bounce.Update ();
      transform.localScale = Vector3.one * m_bounce.value;
    }
  }
  
  void OnMouseDown ()
  {
    if (m_history.Count > 0) {
      var action = m_history.Pop ();
      action.Undo ();
      m_bounce.Begin (1.1f, 1f, 0.5f);
      if (m_history.Count > 0) {
        SetText (m_history.Peek().Description());
      } else {
        SetText("None");
        SetColor(Color.gray);
      }
    }
  }
}
