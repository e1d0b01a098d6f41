/*
 * Keeps the list of joint-to-axis entries and raises Changed whenever entries are added or removed
 * or an entry's ParamAndAxis changes. BindToModel matches the stored entries to the joints found
 * in a model and adds entries for joints left unmatched. LoadFromXML and ToXML persist the list.
 * GetOrCreateAxisMap finds the entry for a joint and creates one with a guessed axis number when
 * none exists.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;
using Jalvador.Lib3D;
using Jalvador.Lib3D.Model;
using Jalvador.SharedLibrary;
using System.Diagnostics.CodeAnalysis;

namespace Jalvador.PlugIns.Visualization3D
{
	public class JointMap : ObservableCollectionEx<JointToAxisMap>
	{
		public JointMap()
		{
			this.CollectionChanging += this.OnMapCollectionChanging;
		}

		/// <summary>
		/// The handler is first removed from every affected item and attached again only for Add.
		/// This way no item is subscribed twice and removed items stop reporting.
		/// </summary>
		private void OnMapCollectionChanging(object sender, NotifyCollectionChangingEventArgs args)
		{
			var col = sender as ObservableCollectionEx<JointToAxisMap>;
			for (int i = 0; i < args.Count; i++)
			{
				col[args.StartIndex + i].PropertyChanged -= this.OnMapItemPropChanged;
				if (args.Action == NotifyCollectionChangingAction.Add)
					col[args.StartIndex + i].PropertyChanged += this.OnMapItemPropChanged;
			}
			this.FireChanged();
		}

		private void OnMapItemPropChanged(object sender, PropertyChangedEventArgs e)
		{
			if (string.CompareOrdinal(e.PropertyName, nameof(JointToAxisMap.ParamAndAxis)) == 0)
			{
				this.FireChanged();
			}
		}

		#region Changed
		public event EventHandler Changed;
		private void FireChanged()
		{
			if (this.Changed != null)
				this.Changed(this, EventArgs.Empty);
		}
		#endregion

		public void BindToModel(ISpatialObject model)
		{
			model.ThrowOnNull("model");

			var children = new List<Joint>(8);
			// Collects every joint reached from the model. When an entry claims a joint, that
			// joint's slot is set to null so it is not offered again.
			Joint.TraceJoints(model, j => children.Add(j));

			//  - resolving duplicate ID given from partially invalid document, due
			//      to 4.0.0.0 bug when the user creates a root joint
			for (int mapIndex = 0; mapIndex < this.Count; )
			{
				JointToAxisMap current = this[mapIndex];
				// An entry that matched no joint and shares its JointID with another entry is
				// dropped. The index does not advance, because RemoveAt shifts the next entry into
				// this slot.
				if (current.Joint == null && this.FirstOrDefault(x => x != current && x.JointID == current.JointID) != null)
				{
					current.MapJoint(null);
					this.RemoveAt(mapIndex);
					continue;
				}
				if (current.MapJoint(children))
				{
					// Clearing the matched slot binds each joint to at most one entry.
					children[children.IndexOf(current.Joint)] = null;
				}
				mapIndex++;
			}

			for (int i = 0; i < children.Count; i++)
			{
				// Each joint still unclaimed gets a new entry with axis -1 and no parameter.
				if (children[i] != null)
				{
					JointToAxisMap childJointMap = new JointToAxisMap(children[i], -1, null);
					this.Add(childJointMap);
				}
			}
			this.FireChanged();
		}

		public void LoadFromXML(XElement data)
		{
			this.Clear();

			foreach (XElement entry in data.Elements("JointToAxisMap"))
			{
				// Entries without a joint ID are skipped.
				if (JointToAxisMap.HasJointID(entry))
				{
					var map = new JointToAxisMap();
					map.FromXml(entry);
					this.Add(map);
				}
			}
		}

		public XElement ToXML()
		{
			return new XElement(_keyJointMap, this.Select(j2am => j2am.ToXml()));
		}

		private const string _keyJointMap = "JointMap";

		/// <summary>
		/// Walks up the parent chain to the nearest ancestor joint that has an entry and starts one
		/// past its axis, or at 0 if there is none. It then steps past axes already used by bound
		/// entries. Example: a parent entry on axis 2 with axes 3 and 4 taken gives 5.
		/// </summary>
		private int GuessAxisNumberMap(Joint j)
		{
			{
				Joint temp = j;
				int axis = 0;
				
				while (temp.Parent is Joint)
				{
					temp = (Joint)temp.Parent;
					var tempJMap = this.FirstOrDefault(x => x.Joint == temp);
					if (tempJMap != null)
					{
						axis = tempJMap.Axis + 1;
						break;
					}
				}
				while (this.FirstOrDefault(x => x.Joint != null && x.Axis == axis) != null)
				{
					axis++;
				}
				return axis;
			}
		}

		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Unexpected")]
		public JointToAxisMap GetOrCreateAxisMap(Joint j)
		{
			JointToAxisMap target = null;

			// An entry holding this exact joint is returned at once. Otherwise the last entry
			// whose JointID equals the joint's name is kept as the result.
			foreach (JointToAxisMap jointToAxTmp in this)
			{
				if (jointToAxTmp.Joint == j)
				{
					return jointToAxTmp;
				}
				if (jointToAxTmp.JointID == j.Name)
				{
					target = jointToAxTmp;
				}
			}
			if (target == null)
			{
				// A new entry gets the guessed axis and the "AXIS_DPOS" parameter and is added to
				// the list.
				target = new JointToAxisMap(j, this.GuessAxisNumberMap(j), "AXIS_DPOS");
				this.Add(target);
			}
			return target;
		}
	}
}
