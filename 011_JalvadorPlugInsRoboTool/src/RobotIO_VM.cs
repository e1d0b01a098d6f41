namespace Jalvador.PlugIns.RoboTool
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Reflection;
    using Jalvador.SharedLibrary;
    using Direction = Jalvador.CommunicationsLibrary.IOSPACE.Direction;
    using Hardware = Jalvador.CommunicationsLibrary.IOSPACE.Hardware;

    using Pelrorix.Windows.Controls;
    using Jalvador.PlugIns.RoboTool.Properties;

    /// <summary>
    /// View-model for a Robot's IO inputs and outputs.
    /// </summary>
    internal class RobotIO_VM : BaseVM
    {
        #region Model
        /// <summary>
        /// The Robot for which we manager the IO.
        /// </summary>
        public RobotDef Robot { get; private set; }
        #endregion

        /// <summary>
        /// Gets a collection representing the IO settings for each Axis in this Robot.
        /// </summary>
        public IEnumerable<AxisIO_VM> Axes { get { return this._axes; } }

        /// <summary>
        /// Gets a list representing the Kgio nputs/outputs.
        /// </summary>
        public IEnumerable<FieldMeta> KgioProps { get { return this._kgioProps; } }

        #region Construction
        private List<AxisIO_VM> _axes = new List<AxisIO_VM>();
        private List<FieldMeta> _kgioProps = new List<FieldMeta>();

        /// <summary>
        /// Initializes a new instance of the RobotIO_VM class.
        /// </summary>
        /// <param name="robot">The RobotDef to manager.</param>
        /// <param name="parent">The Parent view-model.</param>
        public RobotIO_VM(RobotDef robot, BaseVM parent)
            : base(parent)
        {
            Robot = robot;

            //
            // Create the child view-models.
            //
            this._axes = new List<AxisIO_VM>(6);
            foreach (var axis in robot.Axes)
            {
                var child = new AxisIO_VM(this, axis);
                this._axes.Add(child);
                Children.Add(child);
            }

            // Kgio fields are created only in this mode. Otherwise _kgioProps stays empty, so the
            // Kgio validation loop and the Kgio batch methods find nothing to do.
            if (Root.IsRPSV2Enabled)
            {
                // Each property name must match a real property on this class. GetProperty returns
                // null for a misspelt name, and later reflection calls on it would then fail.
                _kgioProps.Add(new FieldMeta(
                    this.GetType().GetProperty("Kgio_KMI"),
                    robot.KgioKMI,
                    true, IOUsage.Kgio_KMI));
                _kgioProps.Add(new FieldMeta(
                    this.GetType().GetProperty("Kgio_KAI"),
                    robot.KgioKAI,
                    true, IOUsage.Kgio_KAI));
                _kgioProps.Add(new FieldMeta(
                    this.GetType().GetProperty("Kgio_ESI"),
                    robot.KgioESI,
                    true, IOUsage.Kgio_ESI));
                _kgioProps.Add(new FieldMeta(
                    this.GetType().GetProperty("Kgio_DMI"),
                    robot.KgioDMI,
                    true, IOUsage.Kgio_DMI));
                _kgioProps.Add(new FieldMeta(
                    this.GetType().GetProperty("Kgio_REI"),
                    robot.KgioREI,
                    true, IOUsage.Kgio_REI));
                _kgioProps.Add(new FieldMeta(
                    this.GetType().GetProperty("Kgio_SAI"),
                    robot.KgioSAI,
                    true, IOUsage.Kgio_SAI));
                _kgioProps.Add(new FieldMeta(
                    this.GetType().GetProperty("Kgio_DEI"),
                    robot.KgioDEI,
                    true, IOUsage.Kgio_DEI));
                _kgioProps.Add(new FieldMeta(
                    this.GetType().GetProperty("Kgio_MEI"),
                    robot.KgioMEI,
                    true, IOUsage.Kgio_MEI));
                // The last argument pair marks direction: the first eight entries are inputs
                // (true) and these three are outputs (false). The batch methods split on this
                // flag.
                _kgioProps.Add(new FieldMeta(
                    this.GetType().GetProperty("Kgio_MPO"),
                    robot.KgioMPO,
                    false, IOUsage.Kgio_MPO));
                _kgioProps.Add(new FieldMeta(
                    this.GetType().GetProperty("Kgio_REO"),
                    robot.KgioREO,
                    false, IOUsage.Kgio_REO));
                _kgioProps.Add(new FieldMeta(
                    this.GetType().GetProperty("Kgio_ERO"),
                    robot.KgioERO,
                    false, IOUsage.Kgio_ERO));

                //
                // in Kgio view-model properties, set their ValueFields to report
                // modification to the RobotDef object.
                //
                foreach (var prop in _kgioProps)
                {
                    // Registering under the property name lets the base class find the backing
                    // field for a binding column by name.
                    this._nameMap[prop.Property.Name] = (ValueFieldBase)prop.Field;
                    ((ValueFieldBase)prop.Field).ReportModified = robot.Context;
                }
            }
        }
        #endregion


        internal override string getError(string columnName)
        {
            // An empty or null column name means "validate everything"; any other name limits the
            // Kgio checks to that one property.
            bool forAll = string.IsNullOrEmpty(columnName);
            //
            // First check ourselves.
            //
            string error = base.getError(columnName);
            
            //
            // Next, check any child view-models.
            //
            if (string.IsNullOrEmpty(error))
            {
                foreach (var child in this._axes)
                {
                    error = child.getError(columnName);
                    if (!string.IsNullOrEmpty(error))
                        break;
                }
            }

            //
            // Finally, check our view-model properties
            // against the data in the robot.
            //
            if (string.IsNullOrEmpty(error))
            {
                var validator = this.Root;
                foreach (var ioProp in this._kgioProps)
                {
                    if (forAll || columnName == ioProp.Property.Name ) {
                        // Robot-level usages pass -1 as the axis index because they belong to no
                        // axis.
                        error = validator.ValidateIO(
                            (int)ioProp.Property.GetValue(this, null), // value
                            ioProp.IsInput,
                            -1,
                            this.Robot.Index,
                            ioProp.Usage);

                        if (!string.IsNullOrEmpty(error))
                            break;
                    }
                }
            }
            return error;
        }

        #region View-model properties
        // These properties are the encapsulation of the underlying data. They also
        // report errors by implementing the System.ComponentModel.IDataErrorInfo.Item
        // indexer.

        #region Actual GIO Usages
        public int Kgio_KMI { get { return this.Robot.KgioKMI.Value; }
            set
            {
                // Only a real change marks the view-model modified and raises notification, so
                // writing back the same value leaves IsModified untouched.
                if (this.Robot.KgioKMI.Value != value) {
                    this.Robot.KgioKMI.Value = value;
                    this.IsModified = true;
                    this.NotifyPropertyChanged("Kgio_KMI");
                    // Validation is propagated after the value is stored, so checks against other
                    // usages see the new line number.
                    PropagateValidation(this, "Kgio_KMI");
                }
            }
        }

        public int Kgio_KAI
        {
            get { return this.Robot.KgioKAI.Value; }
            set
            {
                if (this.Robot.KgioKAI.Value != value)
                {
                    this.Robot.KgioKAI.Value = value;
                    this.IsModified = true;
                    this.NotifyPropertyChanged("Kgio_KAI");
                    PropagateValidation(this, "Kgio_KAI");
                }
            }
        }

        public int Kgio_ESI
        {
            get { return this.Robot.KgioESI.Value; }
            set
            {
                if (this.Robot.KgioESI.Value != value)
                {
                    this.Robot.KgioESI.Value = value;
                    this.IsModified = true;
                    this.NotifyPropertyChanged("Kgio_ESI");
                    PropagateValidation(this, "Kgio_ESI");
                }
            }
        }

        public int Kgio_DMI
        {
            get { return this.Robot.KgioDMI.Value; }
            set
            {
                if (this.Robot.KgioDMI.Value != value)
                {
                    this.Robot.KgioDMI.Value = value;
                    this.IsModified = true;
                    this.NotifyPropertyChanged("Kgio_DMI");
                    PropagateValidation(this, "Kgio_DMI");
                }
            }
        }

        public int Kgio_REI
        {
            get { return this.Robot.KgioREI.Value; }
            set
            {
                if (this.Robot.KgioREI.Value != value)
                {
                    this.Robot.KgioREI.Value = value;
                    this.IsModified = true;
                    this.NotifyPropertyChanged("Kgio_REI");
                    PropagateValidation(this, "Kgio_REI");
                }
            }
        }

        public int Kgio_SAI
        {
            get { return this.Robot.KgioSAI.Value; }
            set
            {
                if (this.Robot.KgioSAI.Value != value)
                {
                    this.Robot.KgioSAI.Value = value;
                    this.IsModified = true;
                    this.NotifyPropertyChanged("Kgio_SAI");
                    PropagateValidation(this, "Kgio_SAI");
                }
            }
        }

        public int Kgio_MEI
        {
            get { return this.Robot.KgioMEI.Value; }
            set
            {
                if (this.Robot.KgioMEI.Value != value)
                {
                    this.Robot.KgioMEI.Value = value;
                    this.IsModified = true;
                    this.NotifyPropertyChanged("Kgio_MEI");
                    PropagateValidation(this, "Kgio_MEI");
                }
            }
        }

        public int Kgio_DEI
        {
            get { return this.Robot.KgioDEI.Value; }
            set
            {
                if (this.Robot.KgioDEI.Value != value)
                {
                    this.Robot.KgioDEI.Value = value;
                    this.IsModified = true;
                    this.NotifyPropertyChanged("Kgio_DEI");
                    PropagateValidation(this, "Kgio_DEI");
                }
            }
        }

        public int Kgio_MPO
        {
            get { return this.Robot.KgioMPO.Value; }
            set
            {
                if (this.Robot.KgioMPO.Value != value)
                {
                    this.Robot.KgioMPO.Value = value;
                    this.IsModified = true;
                    this.NotifyPropertyChanged("Kgio_MPO");
                    PropagateValidation(this, "Kgio_MPO");
                }
            }
        }

        public int Kgio_REO
        {
            get { return this.Robot.KgioREO.Value; }
            set
            {
                if (this.Robot.KgioREO.Value != value)
                {
                    this.Robot.KgioREO.Value = value;
                    this.IsModified = true;
                    this.NotifyPropertyChanged("Kgio_REO");
                    PropagateValidation(this, "Kgio_REO");
                }
            }
        }

        public int Kgio_ERO
        {
            get { return this.Robot.KgioERO.Value; }
            set
            {
                if (this.Robot.KgioERO.Value != value)
                {
                    this.Robot.KgioERO.Value = value;
                    this.IsModified = true;
                    this.NotifyPropertyChanged("Kgio_ERO");
                    PropagateValidation(this, "Kgio_ERO");
                }
            }
        }
        #endregion
        #endregion

        #region Batch update

        private BitArray GetIOUsageMap(bool inputs)
        {
            // build a bitmap of currently allocated inputs
            var controller = MPSingletons.Controller;
            // The map is sized to the larger of MaxIN and MaxIO plus one, so an index equal to
            // either maximum is still addressable. For example, MaxIN 15 and MaxIO 31 give 32
            // bits, indices 0 to 31. Every line index tested later against this map must fall
            // inside that range.
            var inUse = new BitArray(Math.Max(controller.MaxIN+1,controller.MaxIO+1));
            // The map records only lines of the requested direction. It is built once, before any
            // assignment, so lines handed out later by the caller's loop are not in it; the caller
            // relies on its own field list to see those.
            this.Robot.Context.EnumIoInUse((io, input, axisIndex, mcAxis, robotIndex, context) =>
            {
                // Negative values mean "unassigned" (the SetAllUndefined methods write -1), so
                // they are skipped rather than used as bit indices.
                if (input == inputs && io >= 0)
                {
                    inUse[io] = true;
                }
                // Returning true asks the enumerator for the next entry; returning false would end
                // the scan early and leave the map incomplete.
                return true;    // get another item
            },
            this.Root.IsRPSV2Enabled);
            return inUse;
        }

        /// <summary>
        /// Each Kgio field of the given direction gets a virtual line. A field that already holds a
        /// free, matching line keeps it, and the other fields take the lowest unused matching lines
        /// in controller order.
        /// </summary>
        internal void SetAllVirtual_Kgio(bool inputs)
        {
            BitArray inUse = GetIOUsageMap(inputs);

            // Make a list of Fields that need setting.
            var fields = _kgioProps.Where(x => x.IsInput == inputs).ToList();
            // With no Kgio fields (mode off), there is nothing to assign. Returning here also
            // keeps fields[0] below from being reached on an empty list.
            if (fields.Count == 0) return;  // should never happen

            // Go through each SystemDataIndex object: if it's not flagged as in use,
            // and has the appropriate type an direction, then check to see if any axis
            // has it set; if not, give it to the first axis that requires one, remove
            // that axis from the wanted list, and carry on. When no un-associated axis members
            // remain, stop processing.
            foreach (var line in MPSingletons.Controller.DigitalIOLines)
            {
                // ignore lines with wrong direction
                if (inputs && line.Bank.direction != Direction.Input
                    && line.Bank.direction != Direction.InputOutput
                    && line.Bank.direction != Direction.InputOutput_RSI)
                    continue;
                // Output lines are accepted from Output banks and from both bidirectional bank
                // kinds.
                if (!inputs && line.Bank.direction != Direction.Output
                    && line.Bank.direction != Direction.InputOutput
                    && line.Bank.direction != Direction.InputOutput_RSI)
                    continue;

                // ignore lines with physical hardware.
                if (line.Bank.hardware != Hardware.Virtual)
                    continue;
                
                // Has this index already been given to a field -or- is it in use?
                var prop = fields.FirstOrDefault(x => (int)x.Property.GetValue(this, null) == line.Index);
                // A line is handed out only when no remaining field already holds it and the map
                // shows it unused by anything else.
                if (prop == null && !inUse[line.Index])
                {
                    // take the first remaining field
                    prop = fields[0];
                    // Writing through the property setter, not the field, keeps the modified flag,
                    // change notification and validation in step with a manual edit.
                    prop.Property.SetValue(this, line.Index);
                }
                // A field that already holds this line counts as satisfied and keeps its value.
                // Removing it from the list stops it from being given a second line.
                if (prop != null) {
                    // remove it from the list
                    fields.Remove(prop);
                    // Once every field has a line, the scan stops, and the remaining controller
                    // lines are left untouched.
                    if (fields.Count == 0)
                    {
                        return;
                    }
                }
            }
        }
        /// <summary>
        /// Same scheme as the virtual case, but it takes only non-virtual lines. InputOutput_RSI
        /// banks are not accepted here.
        /// </summary>
        internal void SetAllReal_Kgio(bool inputs)
        {
            BitArray inUse = GetIOUsageMap(inputs);

            // Make a list of Fields that need setting.
            var fields = _kgioProps.Where(x => x.IsInput == inputs).ToList();
            if (fields.Count == 0) return;  // should never happen

            // Go through each SystemDataIndex object: if it's not flagged as in use,
            // and has the appropriate type an direction, then check to see if any axis
            // has it set; if not, give it to the first axis that requires one, remove
            // that axis from the wanted list, and carry on. When no un-associated axis members
            // remain, stop processing.
            foreach (var line in MPSingletons.Controller.DigitalIOLines)
            {
                // ignore lines with wrong direction
                if (inputs && line.Bank.direction != Direction.Input
                    && line.Bank.direction != Direction.InputOutput)
                    continue;
                if (!inputs && line.Bank.direction != Direction.Output
                    && line.Bank.direction != Direction.InputOutput)
                    continue;

                // ignore lines without physical hardware.
                if (line.Bank.hardware == Hardware.Virtual)
                    continue;

                // Has this index already been given to a field -or- is it in use?
                var prop = fields.FirstOrDefault(x => (int)x.Property.GetValue(this, null) == line.Index);
                if (prop == null && !inUse[line.Index])
                {
                    // take the first remaining field
                    prop = fields[0];
                    prop.Property.SetValue(this, line.Index);
                }
                if (prop != null)
                {
                    // remove it from the list
                    fields.Remove(prop);
                    if (fields.Count == 0)
                    {
                        return;
                    }
                }
            }
        }



        /// <summary>
        /// Set all unused virtual Kgio inputs/outputs to an unused user bit.
        /// </summary>
        internal void SetAllVirtual_Kgio()
        {
            try
            {
                // In_BatchSet is a counter rather than a flag, so batch calls may nest. The
                // finally block restores it even if an assignment throws part-way.
                this.In_BatchSet++;
                // Inputs and outputs are filled in separate passes, each with its own usage map,
                // because a line index is checked against usages of one direction only.
                SetAllVirtual_Kgio(true);
                SetAllVirtual_Kgio(false);
            }
            finally
            {
                this.In_BatchSet--;
            }
        }
        /// <summary>
        /// Set all unused real Kgio inputs/outputs to an unused (by this axis) value.
        /// </summary>
        internal void SetAllReal_Kgio()
        {
            try
            {
                this.In_BatchSet++;
                SetAllReal_Kgio(true);
                SetAllReal_Kgio(false);
            }
            finally
            {
                this.In_BatchSet--;
            }
        }

        /// <summary>
        /// Gets a value indicating whether we are in the middle of changing many linked properties.
        /// If so, updates to linked peroperties will not be triggered until this value is restored
        /// to false.
        /// </summary>
        public int In_BatchSet { get; private set; }

        #region Calculated Properties

        internal void SetAllUndefined_Axes()
        {
            try
            {
                this.In_BatchSet++;
                foreach (var axis in Axes)
                {
                    // -1 marks a jog input as unassigned, which the usage map skips.
                    axis.FwdJogInput = -1;
                    axis.RevJogInput = -1;
                }
            }
            finally
            {
                this.In_BatchSet--;
            }
        }

        internal void SetAllUndefined_Kgio()
        {
            try
            {
                this.In_BatchSet++;
                foreach (var field in this._kgioProps)
                {
                    // Writing -1 through each property's setter notifies and validates every Kgio
                    // field as it is cleared.
                    field.Property.SetValue(this, -1);
                }
            }
            finally
            {
                this.In_BatchSet--;
            }
        }
        /// <summary>
        /// Set all unused virtual inputs to an unused user bit.
        /// </summary>
        internal void SetAllVirtual_Axes()
        {
            try
            {
                this.In_BatchSet++;
                // Jog lines are always inputs, so only the input usage map is needed.
                var inUse = GetIOUsageMap(true);

                //
                // Make a list of Input properties that need setting, along with the Axis hosting them.
                //
                PropertyInfo revInput = typeof(AxisIO_VM).GetProperty("RevJogInput");
                PropertyInfo fwdInput = typeof(AxisIO_VM).GetProperty("FwdJogInput");
                var properties = new List<Tuple<PropertyInfo, AxisIO_VM>>();
                foreach (var axis in Axes)
                {
                    // Reverse is queued before forward for each axis, so free lines are handed out
                    // as axis 0 reverse, axis 0 forward, axis 1 reverse, and so on, in axis order.
                    properties.Add(new Tuple<PropertyInfo, AxisIO_VM>(revInput, axis));
                    properties.Add(new Tuple<PropertyInfo, AxisIO_VM>(fwdInput, axis));
                }

                //
                // Go through each Ib lineSI: if it's not flagged as in use, and has the right hardware and direction, then:
                // check to see if any input property has $that Ib-line index; if not, give it to the first input prop that
                // requires one, remove that prop from the wanted list, and carry on.
                // When no un-associated axis members remain, stop processing.
                //
                foreach (var line in MPSingletons.Controller.DigitalIOLines)
                {
                    // ignore lines with wrong direction or hardware
                    if (line.Bank.direction != Direction.Input
                        && line.Bank.direction != Direction.InputOutput
                        && line.Bank.direction != Direction.InputOutput_RSI)
                        continue;
                    if(line.Bank.hardware != Hardware.Virtual)
                        continue;
                    // A jog property already holding this line keeps it and is taken off the
                    // wanted list, so one line is never given to two properties.
                    var prop = properties.FirstOrDefault(
                        x => (int)x.Item1.GetValue(x.Item2) == line.Index);

                    // If this index has no association and is not in use, give it to the next unassociate prop.
                    if (prop == null && !inUse[line.Index])
                    {
                        // The list is non-empty here: it is emptied only by the removal below,
                        // which returns as soon as the count reaches zero. With no axes, though,
                        // this index would be out of range.
                        prop = properties[0];
                        prop.Item1.SetValue(prop.Item2, line.Index);
                    }

                    // The property has gotten an index remove it from the list.
                    if(prop != null){
                        properties.Remove(prop);
                        if (properties.Count == 0)
                            return;
                    }
                }
                // The loop can also end without filling every property if the controller runs out
                // of suitable free lines; the unfilled properties keep their old values.
                return;
            }
            finally
            {
                this.In_BatchSet--;
            }
        }
        /// <summary>
        /// Set all unused real inputs to an unused input line.
        /// </summary>
        internal void SetAllReal_Axes()
        {
            try
            {
                this.In_BatchSet++;
                // Real jog inputs follow the same order and rules as the virtual case, but they
                // draw only on non-virtual lines from Input and InputOutput banks.
                var inUse = GetIOUsageMap(true);

                //
                // Make a list of Input properties that need setting, along with the Axis hosting them.
                //
                PropertyInfo revInput = typeof(AxisIO_VM).GetProperty("RevJogInput");
                PropertyInfo fwdInput = typeof(AxisIO_VM).GetProperty("FwdJogInput");
                var properties = new List<Tuple<PropertyInfo, AxisIO_VM>>();
                foreach (var axis in Axes)
                {
                    properties.Add(new Tuple<PropertyInfo, AxisIO_VM>(revInput, axis));
                    properties.Add(new Tuple<PropertyInfo, AxisIO_VM>(fwdInput, axis));
                }

                //
                // Go through each SystemDataIndex object: if it's not flagged as in use, and has the appropriate
                // type an direction, then check to see if any axis has it set; if not, give it to the first axis that requires one,
                // remove that axis from the wanted list, and carry on. When no un-associated axis members remain, stop processing.
                //
                foreach (var line in MPSingletons.Controller.DigitalIOLines)
                {
                    // ignore lines with wrong direction
                    if (line.Bank.direction != Direction.Input
                        && line.Bank.direction != Direction.InputOutput)
                        continue;

                    //ignore virtual lines
                    if (line.Bank.hardware == Hardware.Virtual)
                        continue;

                    var match = properties.FirstOrDefault(
                        x => (int)x.Item1.GetValue(x.Item2) == line.Index);

                    // If this index has no association and is not in use, give it to the next unassigned property.
                    if (match == null && !inUse[line.Index])
                    {
                        match = properties[0];
                        match.Item1.SetValue(match.Item2, line.Index);
                    }
                    if (match != null)
                    {
                        properties.Remove(match);
                        if (properties.Count == 0)
                            return;
                    }
                }
                return;
            }
            finally
            {
                this.In_BatchSet--;
            }
        }
        #endregion
        #endregion

        #region Nested type: AxisIO_VM
        /// <summary>
        /// View-model wrapper for an Axis' IO settings.
        /// </summary>
        public class AxisIO_VM : BaseVM
        {
            /// <summary>
            /// A model object for this view-model.
            /// </summary>
            private RobotDef.AxisBase _axis;

            #region View-model properties
            public int FwdJogInput
            {
                get { return this._axis.FwdJog.Input; }
                set
                {
                    if (this._axis.FwdJog.Input != value)
                    {
                        // Unlike the Kgio setters, these write straight to the axis model and do
                        // not set IsModified here.
                        this._axis.FwdJog.Input = value;
                        this.NotifyPropertyChanged("FwdJogInput");
                        // Only the line numbers are validated; the Invert flags below only raise
                        // change notification.
                        PropagateValidation(this, "FwdJogInput");
                    }
                }
            }

            public bool FwdJogInvert
            {
                get { return this._axis.FwdJog.Invert; }
                set
                {
                    if (this._axis.FwdJog.Invert != value)
                    {
                        this._axis.FwdJog.Invert = value;
                        this.NotifyPropertyChanged("FwdJogInvert");
                    }
                }
            }

            public int RevJogInput
            {
                get { return this._axis.RevJog.Input; }
                set
                {
                    if (this._axis.RevJog.Input != value)
                    {
                        this._axis.RevJog.Input = value;
                        this.NotifyPropertyChanged("RevJogInput");
                        PropagateValidation(this, "RevJogInput");
                    }
                }
            }

            public bool RevJogInvert
            {
                get { return this._axis.RevJog.Invert; }
                set
                {
                    if (this._axis.RevJog.Invert != value)
                    {
                        this._axis.RevJog.Invert = value;
                        this.NotifyPropertyChanged("RevJogInvert");
                    }
                }
            }

            public int Index
            {
                get
                {
                    return this._axis.Index;
                }
            }

            public int MCAxis
            {
                get
                {
                    return this._axis.MCAxis;
                }
            }

            public bool IsRealAxis
            {
                get
                {
                    return this._axis.IsRealAxis;
                }
            }
            #endregion

            #region Construction
            public AxisIO_VM(BaseVM parent, RobotDef.AxisBase axis)
                : base(parent)
            {
                this._axis = axis;
            }
            #endregion


            internal override string getError(string columnName)
            {
                string error;
                bool forAll = string.IsNullOrEmpty(columnName);
                error = base.getError(columnName);
                if (string.IsNullOrEmpty(error))
                {
                    //
                    // Validate against the current data.
                    //
                    var robotVM = this.GetInstance<RobotIO_VM>();
                    var validator = this.Root;
                    if (string.IsNullOrEmpty(error))
                    {
                        if (forAll || columnName == "RevJogInput")
                        {
                            // The reverse input is checked first. The forward input is checked
                            // only if the reverse one passed, so at most one jog error is
                            // reported.
                            error = validator.ValidateIO(this.RevJogInput, true, this._axis.Index, robotVM.Robot.Index, IOUsage.RevJog);
                        }
                        if (string.IsNullOrEmpty(error)) {
                            if (forAll || columnName == "FwdJogInput")
                            {
                                error = validator.ValidateIO(this.FwdJogInput, true, this._axis.Index, robotVM.Robot.Index, IOUsage.FwdJog);
                            }
                        }
                    }
                }
                return error;
            }

        }
        #endregion

        public class FieldMeta
        {
            public readonly PropertyInfo Property;
            public readonly ValueField_I Field;
            public readonly bool IsInput;
            /// <summary>
            /// Usage is the one member left writable; the other three are fixed at construction.
            /// </summary>
            public IOUsage Usage;
            public FieldMeta(PropertyInfo prop, ValueField_I field, bool isInput, IOUsage usage)
            {
                this.Property = prop;
                this.Field = field;
                this.IsInput = isInput;
                this.Usage = usage;
            }
        }
    }
}
