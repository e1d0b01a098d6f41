/*
 * Binds a variable to a VR index, and in VariableBindingVRBit to one bit at that index. The base
 * VR binding inherits loading, applying and cloning, and adds visitor dispatch, display and
 * ordering. The bit subclass layers BitIndex on top. It reads BIT_INDEX after the base load,
 * writes INDEX and BIT_INDEX once complete, and copies BitIndex on clone. Both classes sort by
 * Index first, then by bit.
 */
using System;
using System.ComponentModel;

using Jalvador.CommunicationsLibrary.IEC61131;
using Jalvador.PlugIns.IECProjectProvider.Commands;
using Jalvador.PlugIns.IECProjectProvider.IEC61331;
using Jalvador.PlugIns.IECProjectProvider.Properties;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Collections;
using Jalvador.SharedLibrary.XSD;

namespace Jalvador.PlugIns.IECProjectProvider
{
	public class VariableBindingVR : VariableBinding
	{
		protected VariableBindingVR(VariableBindingFactory factory) : base(factory)
		{ ; }

		public VariableBindingVR() : this(VariableBindingFactory.FactoryVR)
		{ ;}

		public override void Accept(IVariableBindingVisitor visitor)
		{
			visitor.VisitVR(this);
		}

		public override string ToString()
		{
			return string.Format("{0}({1})", ProfileName, IsComplete ? Index.ToString() : Localizable.StrNotSet);
		}

		/// <summary>
		/// When the base comparison ties and the other object is a bit binding, this binding ranks
		/// as bit 0 against that binding's BitIndex; for example, against bit 3 it yields -1.
		/// </summary>
		public override int CompareTo(object obj)
		{
			int res = base.CompareTo(obj);
			if (res != 0 ) return res;

			VariableBindingVRBit p = obj as VariableBindingVRBit;
			if (p != null)
				return 0.CompareTo(p.BitIndex);

			return 0;
		}
	}

	public class VariableBindingVRBit : VariableBindingVR
	{
		private int _bitIndex = -1;

		public VariableBindingVRBit() : base(VariableBindingFactory.FactoryVRBit)
		{ ;}

		public int BitIndex
		{
			get { return _bitIndex; }
			// IsComplete depends on BitIndex, so both change notifications are raised, and only on
			// a real change.
			set
			{
				if (value != _bitIndex)
				{
					_bitIndex = value;
					NotifyPropertyChanged("BitIndex");
					NotifyPropertyChanged("IsComplete");
				}
			}
		}

		public override void LoadFrom(ProjectItemVar var)
		{
			base.LoadFrom(var); // do not forget to load base properties
			string profile = var != null ?  var.EmbeddedProfile : string.Empty;
			// An empty profile, or any exception while reading BIT_INDEX, sets BitIndex to -1,
			// which leaves the binding incomplete.
			if (string.IsNullOrEmpty(profile))
			{
				BitIndex = -1;
			}
			else
			{
				try
				{
					BitIndex = ParseProfileValue(profile, "BIT_INDEX");
				}
				catch (Exception)
				{
					BitIndex = -1;
				}
			}
		}

		public override VariableBinding ApplyTo(ProjectItemVar var)
		{
			string profile = string.Empty;
			// For example, index 5 with bit 3 writes "VERS=1 INDEX=5 BIT_INDEX=3"; an incomplete
			// binding writes an empty profile.
			if (IsComplete)
			{
				profile = string.Format("VERS=1 INDEX={0} BIT_INDEX={1}", Index, BitIndex);
			}

			return var.ApplyBinding(this, ProfileName, profile); 
		}

		public override void Accept(IVariableBindingVisitor visitor)
		{
			visitor.VisitVRBit(this);
		}

		public override VariableBinding Clone(IProject project)
		{
			VariableBindingVRBit binding = base.Clone(project) as VariableBindingVRBit;
			binding.BitIndex = BitIndex;
			return binding;
		}
	
		public override string ToString()
		{
			return string.Format("{0}({1}).{2}", ProfileName, Index != -1 ? Index.ToString() : Localizable.StrNotSet, BitIndex != -1 ? BitIndex.ToString() : Localizable.StrNotSet);
		}

		public override bool IsComplete
		{
			get
			{
				return base.IsComplete && BitIndex != -1;
			}
		}

		/// <summary>
		/// Compares Index first, then compares BitIndex with the other's bit, taking 0 for a
		/// non-bit binding. With equal indexes, bit 3 against a plain VR binding gives 1, and an
		/// unset bit (-1) gives -1.
		/// </summary>
		public override int CompareTo(object obj)
		{
			if (obj == null) return 1;
			VariableBinding b = obj as VariableBinding;
			int res = -1;
			if ((res = Index.CompareTo(b.Index)) != 0) return res;

			int myIndex = 0;

			VariableBindingVRBit p = obj as VariableBindingVRBit;
			if (p != null)
			{
				myIndex = p.BitIndex;
			}

			return BitIndex.CompareTo(myIndex);
		}
	}
}
