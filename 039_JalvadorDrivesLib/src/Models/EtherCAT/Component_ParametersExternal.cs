using System;
using System.Collections.Generic;
using System.Linq;
using Jalvador.SharedLibrary;
using d = Jalvador.CommunicationsLibrary;

namespace Jalvador.DrivesLib.Models.EtherCAT
{
    /// <summary>
    /// This component reads and writes external parameter to the drive. External
    /// values are stored in the drive rather than the properties and parameters for this case.
    /// </summary>
    public class Component_ParametersExternal : Component_Parameters
    {
        #region private data

        /// <summary>
        /// Kept so that subset editors created later get the same state object.
        /// </summary>
        private ModuleState _driveState;

        /// <summary>
        /// The data link used to read and write parameters
        /// </summary>
        private IDataLink _dataLink;

        private IEnumerable<Parameter> _parameters;

        #endregion

        #region Parameters

        /// <summary>
        /// Returns only the externally linked parameters passed in, not any loaded by the base
        /// component.
        /// </summary>
        public override IEnumerable<Parameter> Parameters { get { return _parameters; } }

        #endregion

        #region contstructor

        /// <summary>
        /// Standard constructor
        /// </summary>
        /// <param name="module">The module</param>
        /// <param name="driveState">Current state</param>
        /// <param name="externalDataLink">The data link that will be used to communicate</param>
        public Component_ParametersExternal(Module module, ModuleState driveState, ParameterResources resources, IEnumerable<Parameter> parameters, IDataLink externalDataLink, AsyncActionHelper asyncHelper)
            : base(module, driveState, resources, false, asyncHelper)
        {
            _driveState = driveState;
            _parameters = parameters;
            _dataLink = externalDataLink;
        }

        /// <summary>
        /// Used only by CreateSubSetEditor; it shares the parent's data link, so sub-editors read
        /// and write through the same mover objects.
        /// </summary>
        private Component_ParametersExternal(Module module, ModuleState driveState, IEnumerable<Parameter> parameters, IDataLink dataLink, bool simpleMode, int ioTimeout = 0, AsyncActionHelper asyncHelper = null)
            : base(module, driveState, parameters, simpleMode, ioTimeout, asyncHelper)
        {
            _driveState = driveState;
            _parameters = parameters;
            _dataLink = dataLink;
        }

        /// <summary>
        /// Parameters whose Index is not among the requested ids are dropped, and ids with no
        /// matching parameter are ignored; an empty request yields an empty editor.
        /// </summary>
        public override Component_Parameters CreateSubSetEditor(IEnumerable<ushort> parameters, bool simpleMode = true, int ioTimeout = 0, bool addGroups = false)
        {
            List<Parameter> list = Parameters
                .Join(parameters, parameter => parameter.Index, id => id, (parameter, id) => parameter)
                .ToList();

            return new Component_ParametersExternal(Module, _driveState, list, _dataLink, simpleMode, ioTimeout, _asyncHelper);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Reads and writes go through the external link rather than the drive's normal parameter
        /// link.
        /// </summary>
        public override IDataLink GetDataLink()
        {
            return _dataLink;
        }

        #endregion
    }
}
