/*
 * An event with no data, signalling that cover art was captured.
 */
using UnityEngine;

public class CoverArtCaptured : IEvent
{
  public CoverArtCaptured ()
  {
  }
}
