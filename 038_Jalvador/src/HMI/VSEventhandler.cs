/*
 * Gives a page event an assignment of a value to a target data point. The value is either another
 * data point read each time the event fires, or a constant converted to the target's type once,
 * when the handler is built.
 */
using System.Windows.Forms;
using System;
using Jalvador.HMI.Controls;
using Jalvador.HMI.Support;

namespace Jalvador.HMI
{
    /// <summary>
    /// VSEventHandler - handles event in the form of
    /// <VS(MCVAR)@This>, which triggers the variable to switch page.
    /// MCVAR currently must be a VM_STATE type variable.
    /// </summary>
    class VSEventHandler : EventHandlerBase, ITGDResolvable
    {
        /// <summary>
        /// Either an IDataPoint, evaluated on each execute, or a constant already converted to the
        /// target's ValueType where that was possible.
        /// </summary>
        object m_Source;
        IDataPoint m_Target;
        bool m_IsResolved;

        public VSEventHandler(IDataPoint target, object source)
        {
            m_Target = target;
            m_Source = source;

            // Conversion is skipped when the target reports no type or the source is a data point.
            if (m_Target.ValueType != null && (!(source is IDataPoint)))
            {
                try
                {
                    // For Bitmap or Image targets, a string ending in '*' is kept as the raw
                    // string instead of being converted.
                    if (source is string
                        && (m_Target.ValueType == typeof(System.Drawing.Bitmap) || m_Target.ValueType == typeof(System.Drawing.Image))
                        && ((string)source).EndsWith("*"))
                    {
                        m_Source = source;
                    }
                    else
                    {
                        m_Source = ObjectFactory.ChangeType(source, m_Target.ValueType, SharedEnvironment.Instance.Culture, true);
                    }
                }
                catch (Exception e)
                {
                    // If conversion fails, the problem is reported and m_Source keeps the
                    // unconverted value, which is then assigned at execute time.
                    ProblemReport.AddMsgAndLog(target, e.Message);
                }
            }
        }
#region EventHandlerBase override
        protected override void execute(object sender, EventArgs e)
        {
            int dummy;
            object src = m_Source is IDataPoint ? (m_Source as IDataPoint).GetValue(out dummy) : m_Source;
            // Logs "SpyName=value" to the inspector before the assignment. A null value logs as an
            // empty string.
            Jalvador.HMIClient.Inspector.InspectorForm.AddExecuteLogMsg(m_Target.SpyName + "=" + (src != null ? src.ToString(): string.Empty), 3);
            m_Target.SetValue(src);
        }
#endregion EventHandlerBase override
#region ITGDResolvable
        public void Resolve(ITGDResolveContext context, ComponentMetadata owner)
        {
            if (!IsResolved)
            {
                ITGDResolvable iSource = m_Source as ITGDResolvable;
                if (iSource != null)
                    iSource.Resolve(context, owner);
                iSource = m_Target as ITGDResolvable;
                if (iSource != null)
                    iSource.Resolve(context, owner);
                // The flag is set after one pass whether or not the parts report themselves
                // resolved, so a later call does nothing.
                m_IsResolved = true;
            }
        }

        public bool IsResolved
        {
            get 
            {
                return m_IsResolved;
            }
        }
#endregion ITGDResolvable
#region ITGDExecutable
        public string Description
        {
            // Shows the source's Description when it is a data point, and otherwise the constant's
            // ToString.
            get { return string.Format("VSEventHandler: {0} = {1}", m_Target.Description, m_Source is IDataPoint ? (m_Source as IDataPoint).Description : m_Source.ToString()); }
        }
#endregion ITGDExecutable
    }
}
