/*
 * Animates every joint of a skeleton back and forth over time. Each NextFrame call turns the
 * milliseconds since the previous call into a step and moves each joint by it in that joint's own
 * direction. The direction flips when the joint reports a limit. Per-joint state lives in a
 * dictionary keyed by the joint's hash code.
 */
using System;
using System.Collections.Generic;
using Jalvador.Lib3D.Model;
using Jalvador.Lib3D.Properties;

namespace Jalvador.Lib3D
{
  public class SkeletonAnimator
	{
    class JAnim
    {
      public int JointHash;
      public int Pass;
      public int Direction = 1;
    }

    int _lastFrameTicks = 0;
    readonly Node _skeleton;
    readonly Dictionary<int, JAnim> _joints = new Dictionary<int, JAnim>(12);

    int _frameNumber = 1;

    public SkeletonAnimator(Node skeleton)
    {
      if (skeleton == null)
      {
        throw new ArgumentNullException(null, Localizable.StrSkeletonCannotBeNull);
      }
      _skeleton = skeleton;
      FramePeriod = 100;
      Step = 1f;
    }

    public float Step { get; set; }
    public int FramePeriod { get; set; }

    public bool IsRunning
    {
      get { return _lastFrameTicks != 0; }
      set
      {
        // A tick count of 0 means stopped; starting records the current time, so the first frame
        // measures from here.
        _lastFrameTicks = (value? Environment.TickCount: 0);
      }
    }

    public void NextFrame()
    {
      if (_lastFrameTicks != 0)
      {
        int currentTicks = Environment.TickCount;
        int fp = FramePeriod > 0? FramePeriod: 100;
        // Example: Step 1, 250 ms elapsed and FramePeriod 100 give 2.5 units of movement.
        float steps = Step * (currentTicks - _lastFrameTicks) / fp;
        // Time advances even while Frozen, so unfreezing does not release the paused interval as
        // one large jump.
        _lastFrameTicks = currentTicks;

        if (Frozen == false)
        {
          int jointCount = 0;
          Joint.TraceJoints(_skeleton, j =>
          {
            jointCount++;
            int jh = j.GetHashCode();
            JAnim ja;
            if (_joints.TryGetValue(jh, out ja) == false)
            {
              ja = new JAnim { JointHash = jh };
              _joints[jh] = ja;
            }
            if (j.CheckLimit() != 0)
            {
              ja.Direction = -ja.Direction;
            }
            j.RelativeMove(steps * ja.Direction);
            ja.Pass = _frameNumber;
          });
          // Entries whose Pass was not stamped with this frame's number belong to joints no longer
          // visited, and they are dropped.
          if (jointCount != _joints.Count)
          {
            var stale = new List<int>();
            foreach (JAnim ja in _joints.Values)
            {
              if (ja.Pass != _frameNumber)
              {
                stale.Add(ja.JointHash);
              }
            }
            foreach (int jh in stale)
            {
              _joints.Remove(jh);
            }
          }
          _frameNumber++;
        }
      }
    }

    public bool Frozen { get; set; }

    /// <summary>
    /// Moves every joint to 0 but keeps each joint's stored direction.
    /// </summary>
    public void ResetPos()
    {
      Joint.TraceJoints(_skeleton, j =>
      {
        j.MoveTo(0);
      });
    }

  }
}
