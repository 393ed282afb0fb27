/*
 * An empty marker component and two events, each carrying one DrawingSurface, to announce that the
 * surface is activated or deactivated.
 */
using UnityEngine;

public class DrawingSurface : MonoBehaviour
{
}

public class ActivateDrawingSurface : IEvent
{
  public ActivateDrawingSurface (DrawingSurface ds)
  {
    surface = ds;
  }
  
  public DrawingSurface surface { get; private set; }
}

public class DeactivateDrawingSurface : IEvent
{
  public DeactivateDrawingSurface (DrawingSurface ds)
  {
    surface = ds;
  }
  
  public DrawingSurface surface { get; private set; }
}
