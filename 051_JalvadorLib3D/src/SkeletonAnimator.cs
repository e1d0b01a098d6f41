using System;
using MathLib;
using Jalvador.Base;
using System.Collections.Generic;
using Jalvador.Lib3D.Model;
using Jalvador.Lib3D.Properties;
using SharpDX;

namespace Jalvador.Lib3D
{
	/// <summary>
	/// Swings every joint of a skeleton back and forth, reversing each joint when it reaches its
	/// limit.
	/// </summary>
	public class SkeletonAnimator
	{
		private Dictionary<int, JAnim> _joints = new Dictionary<int, JAnim>(12);
		private int _lastFrameTicks = 0;
		private Node _skeleton;
		private int _frameNumber = 1;

		public SkeletonAnimator(Node skeleton)
		{
			if (skeleton == null) throw new ArgumentNullException(null, Localizable.StrSkeletonCannotBeNull);

			_skeleton = skeleton;
			FramePeriod = 100; // msec
			Step = 1.0f;
		}

		/// <summary>
		/// Defines the gap (in degrees) between frames.
		/// </summary>
		public float Step { get; set; }

		/// <summary>
		/// The period (in msec) between the two frames.
		/// </summary>
		public int FramePeriod { get; set; }

		/// <summary>
		/// Whether the animation is running.
		/// </summary>
		public bool IsRunning
		{
			get { return _lastFrameTicks > 0; }
			set
			{
				// Environment.TickCount can be zero or negative, and then the animation reads as
				// stopped.
				_lastFrameTicks = value ? Environment.TickCount : 0;
			}
		}

		/// <summary>
		/// Shift every joint using the animation parameters defined earlier.
		/// </summary>
		public void NextFrame()
		{
			if (_lastFrameTicks > 0)
			{
				// it is running
				int currentTicks = Environment.TickCount;
				int period = FramePeriod > 0 ? FramePeriod : 100;
				// The step scales with elapsed time, so speed stays steady at uneven frame rates:
				// 250 ms at a 100 ms period and Step 1 moves 2.5.
				float steps = Step * (currentTicks - _lastFrameTicks) / period;
				_lastFrameTicks = currentTicks;

				if (!Frozen)
				{
					int jointCount = 0;
					Joint.TraceJoints(_skeleton, 
						(j) => {
							jointCount++;
							// Joints are keyed by hash code, so two joints with the same hash
							// share one direction entry.
							int jointHash = j.GetHashCode();
							JAnim ja;
							if (!_joints.TryGetValue(jointHash, out ja))
							{
								ja = new JAnim() { JointHash = jointHash };
								_joints[jointHash] = ja;
							}

							int res = j.CheckLimit();
							if (res != 0)
							{
								ja.Direction = -ja.Direction;
							}

							j.RelativeMove(steps * ja.Direction);
							ja.Pass = _frameNumber;

						});
					// Entries whose joints were not visited this frame are removed so the
					// dictionary does not grow.
					if (jointCount != _joints.Count)
					{
						// some joints are not anymore part of the tree: excise
						List<int> staleHashes = new List<int>();
						foreach (JAnim ja in _joints.Values)
						{
							if (ja.Pass != _frameNumber)
								staleHashes.Add(ja.JointHash);
						}
						foreach (int jointHash in staleHashes)
						{
							_joints.Remove(jointHash);
						}
					}

					_frameNumber++;
				}
			}
		}

		/// <summary>
		/// Suspends joint motion while IsRunning stays on.
		/// </summary>
		public bool Frozen { get; set; }

		public void ResetPos()
		{
			Joint.TraceJoints(_skeleton, (j) => { j.MoveTo(0); });
		}

		/// <summary>
		/// Characteristic of a joint for animating (or simulating) a joint moving back and forth
		/// </summary>
		private class JAnim
		{
			/// <summary>
			/// Joint's hash
			/// </summary>
			public int JointHash;
			/// <summary>
			/// Direction of its move: 1 or -1
			/// </summary>
			public int Direction = 1;

			/// <summary>
			/// Frame number used to detect joints that are not part of the animated object anymore; whose
			/// <see cref="Node.Parent"/> has been set to <c>null</c>.
			/// </summary>
			public int Pass;
		}
	}
}
