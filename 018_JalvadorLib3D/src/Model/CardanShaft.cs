using System;
using System.Linq;
using SharpDX;

namespace Jalvador.Lib3D.Model
{
    /// <summary>
    /// Drive shaft made of two universal joints joined by a sliding Linear part. Turning Active
    /// recomputes Linear's travel and the four hinge angles.
    /// </summary>
    public class CardanShaft: KinematicGroup.KinematicGroupBase
    {
        Joint _reference;
        Vector3 _targetDir;
        Vector3 _targetPos;

        /// <summary>
        /// Span between the Hinge1 and Hinge3 base points when the joints were set up. Linear's
        /// travel is measured from it.
        /// </summary>
        float _length;

        #region Public Properties

        /// <summary>
        /// Gets the root <see cref="Joint"/> - the <see cref="Active"/> one.
        /// </summary>        
        public override Joint Root => Active;

        /// <summary>
        /// Gets the <see cref="Joint"/> that "drives" this <see cref="CardanShaft"/>.
        /// </summary>        
        public Joint Active { get; private set; }
        /// <summary>
        /// Gets one rotary <see cref="Joint"/> part of the <see cref="CardanShaft"/> - from the <see cref="Active"/> to the <see cref="Linear"/> part.
        /// </summary>        
        public Joint Hinge1 { get; private set; }
        /// <summary>
        /// Gets one rotary <see cref="Joint"/> part of the <see cref="CardanShaft"/> - from the <see cref="Active"/> to the <see cref="Linear"/> part.
        /// </summary>        
        public Joint Hinge2 { get; private set; }
        /// <summary>
        /// Gets the linear <see cref="Joint"/> part of the <see cref="CardanShaft"/> between <see cref="Hinge2"/> and <see cref="Hinge3"/>
        /// </summary>       
        public Joint Linear { get; private set; }
        /// <summary>
        /// Gets one rotary <see cref="Joint"/> part of the <see cref="CardanShaft"/> - from the <see cref="Linear"/> to the output part.
        /// </summary>        
        public Joint Hinge3 { get; private set; }
        /// <summary>
        /// Gets one rotary <see cref="Joint"/> part of the <see cref="CardanShaft"/> - from the <see cref="Linear"/> to the output part.
        /// </summary>        
        public Joint Hinge4 { get; private set; }

        /// <summary>
        /// Gets or sets the reference <see cref="Joint"/> for that <see cref="CardanShaft"/>
        /// </summary>        
        public Joint Reference
        {
            get { return _reference; }
            set
            {                
                // Assigning the same joint again skips the recompute.
                if(_reference != value)
                {
                    _reference = value;
                    UpdateConstruct();
                }                   
            }
        }
        /// <summary>
        /// Gets or sets the target direction for the <see cref="Hinge4"/>, thus the output direction.
        /// </summary>        
        public Vector3 TargetDir
        {
            get { return _targetDir; }
            set
            {
                // Only a changed value triggers UpdateConstruct. The comparison is exact, so any
                // float difference counts.
                if (_targetDir != value)
                {
                    _targetDir = value;
                    UpdateConstruct();
                }
            }
        }
        /// <summary>
        /// Gets or sets the target neutral position for the center of the <see cref="Hinge3"/> axis, thus the output position.
        /// </summary>        
        public Vector3 TargetPos
        {
            get { return _targetPos; }
            set
            {
                if(_targetPos != value)
                {
                    _targetPos = value;
                    UpdateConstruct();
                }                
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="CardanShaft"/> class.
        /// </summary>
        /// <param name="name"> The name. </param>
        /// <param name="active">Active axis </param>
        /// <param name="hinge1">First rotary part on the input side</param>
        /// <param name="hinge2">Second rotary part on the input side</param>
        /// <param name="linear">The linear part.</param>
        /// <param name="hinge3">First rotary part on the output side</param>
        /// <param name="hinge4">Second rotary part on the output side</param>
        public CardanShaft(string name, Joint active, Joint hinge1, Joint hinge2, Joint linear, Joint hinge3, Joint hinge4)
        {
            Init(name, active, hinge1, hinge2, linear, hinge3, hinge4);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CardanShaft"/> class.
        /// </summary>
        /// <param name="namePrefix">
        /// The name used as a prefix for the individual <see cref="Joint"/>s - Active, Hinge1, Hinge2, Linear, Hinge3 and Hinge4
        /// </param>      
        public CardanShaft(string namePrefix)
        {
            this.Name = namePrefix;

            Active = new Joint(Joint.JointType.Rotary, 360f, -360f, 0f);
            Active.Name = namePrefix + "_Active";
            Active.KinematicGroup = this;
            // Only Active's movement is subscribed. Moving another joint directly does not
            // recompute the shaft.
            Active.MovementChanged += Active_MovementChanged;

            Hinge1 = new Joint(Joint.JointType.Rotary, 360f, -360f, 0f);
            Hinge1.Name = namePrefix + "_Hinge1";
            // Each InitJoint call pairs a joint with the one before it, giving the chain Active,
            // Hinge1, Hinge2, Linear, Hinge3, Hinge4.
            InitJoint(Hinge1, Active, true);

            Hinge2 = new Joint(Joint.JointType.Rotary, 360f, -360f, 0f);
            Hinge2.Name = namePrefix + "_Hinge2";
            InitJoint(Hinge2, Hinge1, true);

            Linear = new Joint(Joint.JointType.Linear, 360f, -360f, 0f);
            Linear.Name = namePrefix + "_Linear";
            InitJoint(Linear, Hinge2, true);

            Hinge3 = new Joint(Joint.JointType.Rotary, 360f, -360f, 0f);
            Hinge3.Name = namePrefix + "_Hinge3";
            InitJoint(Hinge3, Linear, true);

            Hinge4 = new Joint(Joint.JointType.Rotary, 360f, -360f, 0f);
            Hinge4.Name = namePrefix + "_Hinge4";
            InitJoint(Hinge4, Hinge3, true);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Sets the name of the <see cref="CardanShaft"/> and if needed its individual axes names.
        /// </summary>
        /// <param name="namePrefix">Value of the name to be set</param>
        /// <param name="updateAxisNames">
        /// if <c> true </c> all axes will have the value of the <paramref name="namePrefix"/> as prefix.
        /// </param>
        public void SetName(string namePrefix, bool updateAxisNames)
        {
            this.Name = namePrefix;

            // With updateAxisNames false, the joints keep their old names.
            if(updateAxisNames)
            {
                Active.Name = namePrefix + "_Active";
                Hinge1.Name = namePrefix + "_Hinge1";
                Hinge2.Name = namePrefix + "_Hinge2";
                Linear.Name = namePrefix + "_Linear";
                Hinge3.Name = namePrefix + "_Hinge3";
                Hinge4.Name = namePrefix + "_Hinge4";
            }
        }
        /// <summary>
        /// Sets the <see cref="Active"/>, <see cref="Hinge1"/>, <see cref="Hinge2"/>, <see cref="Linear"/>, <see cref="Hinge3"/> and <see cref="Hinge4"/> <see cref="Joint"/>.
        /// </summary>
        /// <param name="activeDir">The <see cref="Active"/> axis direction.</param>
        /// <param name="center12">The common center of <see cref="Hinge1"/> and <see cref="Hinge2"/>.</param>
        /// <param name="hinge1Dir">The <see cref="Hinge1"/> axis direction.</param>
        /// <param name="hinge2Dir">The <see cref="Hinge2"/> axis direction.</param>
        /// <param name="center34">The common center of <see cref="Hinge3"/> and <see cref="Hinge4"/>.</param>
        /// <param name="hinge3Dir">The <see cref="Hinge3"/> axis direction.</param>
        /// <param name="hinge4Dir">The <see cref="Hinge4"/> axis direction.</param>
        /// <param name="outputDir">The output direction.</param>
        public void SetJoints(Vector3 activeDir, Vector3 center12, Vector3 hinge1Dir, Vector3 hinge2Dir, Vector3 center34, Vector3 hinge3Dir, Vector3 hinge4Dir, Vector3 outputDir)
        {
            using (var lh = new LockPassiveJointUpdateHelper(this))
            {
                // The inputs are normalized copies, so callers may pass axes of any nonzero
                // length.
                Vector3 dir1 = activeDir; dir1.Normalize();
                Vector3 dir2 = hinge1Dir; dir2.Normalize();
                Vector3 dir3 = hinge2Dir; dir3.Normalize();
                Vector3 dir4 = hinge3Dir; dir4.Normalize();
                Vector3 dir5 = hinge4Dir; dir5.Normalize();
                // The shaft direction points from center34 toward center12. The two centers must
                // differ to give a direction.
                Vector3 dir6 = (center12 - center34); dir6.Normalize();
                Vector3 dir7 = outputDir; dir7.Normalize();

                // Each call takes a joint's own axis and then the next joint's axis, so
                // consecutive frames share an axis. Hinge2 and Linear share the shaft direction.
                Active.SetWorldToLocal(center12, dir1, dir2);
                Hinge1.SetWorldToLocal(center12, dir2, dir3);
                Hinge2.SetWorldToLocal(center12, dir3, dir6);
                Linear.SetWorldToLocal(center34, dir6, dir4);
                Hinge3.SetWorldToLocal(center34, dir4, dir5);
                Hinge4.SetWorldToLocal(center34, dir5, dir7);

                // The targets are set after the frames, so the recompute their setters trigger
                // sees the new frames. TargetPos is the shared center of Hinge3 and Hinge4.
                TargetPos = center34;
                TargetDir = dir7;
                // This is read after the frames are placed, so it measures the new geometry.
                _length = (Hinge1.BasePoint - Hinge3.BasePoint).Length();
            }
        }

        /// <summary>
        /// Copy all geometry and property values from this instance to the <paramref name="to"/> one.
        /// </summary>
        /// <param name="to">The <see cref="CardanShaft"/> instance to be updated.</param>
        public void CopyTo(CardanShaft to)
        {
            to.Name = Name;

            using (var lh = new LockPassiveJointUpdateHelper(to))
            {
                CopyTo(Active, to.Active);
                CopyTo(Hinge1, to.Hinge1);
                CopyTo(Hinge2, to.Hinge2);
                CopyTo(Linear, to.Linear);
                CopyTo(Hinge3, to.Hinge3);
                CopyTo(Hinge4, to.Hinge4);

                // The targets are copied after the joints, so any recompute they cause sees the
                // copied joints.
                to._length = _length;
                to.TargetDir = TargetDir;
                to.TargetPos = TargetPos;
            }
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        /// <param name="name"> The name. </param>
        /// <param name="rotary">The active rotary axis </param>
        /// <param name="hinge1">First rotary part on the input side </param>
        /// <param name="hinge2">Second rotary part on the input side </param>
        /// <param name="linear">The linear part between the two sides </param>
        /// <param name="hinge3">First rotary part on the output side </param>
        /// <param name="hinge4">Second rotary part on the output side</param>
        /// <exception cref="System.ArgumentNullException"></exception>
        public void Init(string name, Joint rotary, Joint hinge1, Joint hinge2, Joint linear, Joint hinge3, Joint hinge4)
        {
            Name = name;

            // A null argument throws after the earlier joints are already assigned and wired up.
            Active = rotary ?? throw new System.ArgumentNullException("rotary");
            Active.KinematicGroup = this;
            Active.MovementChanged += Active_MovementChanged;

            Hinge1 = hinge1 ?? throw new System.ArgumentNullException("hinge1");
            InitJoint(hinge1, rotary, true);

            Hinge2 = hinge2 ?? throw new System.ArgumentNullException("hinge2");
            InitJoint(hinge2, hinge1, true);

            Linear = linear ?? throw new System.ArgumentNullException("linear");
            InitJoint(linear, hinge2, true);

            Hinge3 = hinge3 ?? throw new System.ArgumentNullException("hinge3");
            InitJoint(hinge3, linear, true);

            Hinge4 = hinge4 ?? throw new System.ArgumentNullException("hinge4");
            InitJoint(hinge4, hinge3, true);

            // The output target is taken from Hinge4's current axis and base point, so the shaft
            // starts aimed where it already is.
            _length = (Hinge1.BasePoint - Hinge3.BasePoint).Length();
            TargetDir = Hinge4.AxisX;
            TargetPos = Hinge4.BasePoint;
        }
        #endregion

        #region Event Handlers
        void Active_MovementChanged(Joint sender, float movement)
        {
            UpdateConstruct();
        } 
        #endregion
        #region Protected Methods
        /// <inheritdoc/>
        protected override void UpdateConstructCore()
        {
            // Hinge1's base point is carried through Active and each parent above it, stopping
            // before Reference, so it is expressed relative to Reference. With a null Reference
            // the walk runs to the top of the chain.
            Vector3 n = Hinge1.BasePoint;
            for (var j = Root; j != null && j != Reference; j = j.Parent as Joint)
            {
                Matrix m;
                j.GetTransformation(out m);
                Vector3.TransformCoordinate(ref n, ref m, out n);
            }

            // Offset from the output target to the moved Hinge1 point. Its length sets the slide,
            // and its direction feeds the input-side hinge angles.
            Vector3 v = n - _targetPos;
            float l = (float)v.Length();
            v.Normalize();

            // The slide makes up the difference between the setup span and the current one. For
            // example, a _length of 250 with a current span of 260 moves Linear to -10, and a span
            // of 240 moves it to 10.
            Linear.MoveTo(_length- l);

            // Hinge1 and Hinge2 move only when CalcHingeAngles returns true. Otherwise they keep
            // their previous angles.
            if (UniversalJoint.CalcHingeAngles(Reference, Active, Hinge1, Hinge2, ref v, out float a, out float b))
            {
                Hinge1.MoveTo(a);
                Hinge2.MoveTo(b);
            }

            // The output hinges are solved against the stored TargetDir, not the turning input.
            // They likewise stay put when no solution is returned.
            if (UniversalJoint.CalcHingeAngles(Reference, Linear, Hinge3, Hinge4, ref _targetDir, out float c, out float d))
            {
                Hinge3.MoveTo(c);
                Hinge4.MoveTo(d);
            }
        }
        #endregion

    }
}
