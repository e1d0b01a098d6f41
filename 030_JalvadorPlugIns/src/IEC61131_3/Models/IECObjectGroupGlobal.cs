/*
 * Represents the project's group of global variables, whose members are the non-system variables
 * flagged as Jalvador globals in the project database. Creating or pasting a variable first makes
 * the database record, then loads it into the group through LoadVariable. It then applies a
 * binding and the remaining attributes and reports the variable to the project's
 * GlobalVariablesManager. Deletion reports to the manager before the base class removes the
 * variable. LoadVariable refuses nested calls through two fields, so loading one variable cannot
 * load another inside it.
 */
using System;
using Jalvador.PlugIns.IEC61131_3.NativeAPI;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Global;
using Jalvador.SharedLibrary.XSD;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
    public class IECObjectGroupGlobal : IECObjectGroupVirtual
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="project">Owning project.</param>
        /// <param name="groupID">Group ID.</param>
        public IECObjectGroupGlobal(IECContainer project, uint groupID) :
            base(project, groupID)
        {
        }

        public override string DisplayName
        {
            get
            {
                // The name is fixed to the container's global group name, and assignments are
                // ignored.
                return IECContainer.GlobalVariablesGroupName;
            }
            set { }
        }

        public override bool IsSupported
        {
            get
            {
                // The group is supported when the global binding factory chosen for the controller
                // accepts that controller.
                return VariableBindingFactory.GetFactoryFor(BindingType.BIND_GLOBAL,
                    IECBindingIsSupportedBy.GetIECBindingIsSupportedBy(Controller)).IsSupportedBy(
                    IECBindingIsSupportedBy.GetIECBindingIsSupportedBy(Controller));
            }
        }

        protected override bool CanBeOwnerOf(IECObjectVariable var)
        {
            // Only non-system variables with the Jalvador global flag belong here. The ID overload
            // below asks the database for the same flag without loading the variable.
            return !var.IsSystem && var.IsJalvadorGlobal;
        }

        protected override bool CanBeOwnerOf(uint varID)
        {
            return IECObjectVariable.IsJalvadorGlobalVariable(Container.DbClient, Container.ProjectID, varID);
        }

        public override IECObjectVariable CreateVariable(string type, int stringLength,
            bool isInput, bool isOutput, string name, int index, VariableBinding binding,
            string comment = "", bool isReadOnly = false, string arrayMultyDimension = "",
            string initialValue = "", bool isJalvadorGlobal = false, apiaccess_t apiaccess = apiaccess_t.none, bool isRetain = false)
        {
            uint varID = CreateVariableCore(type, stringLength, isInput, isOutput, name, index);
            // A zero ID means the database could not create the variable.
            if (varID == 0)
            {
                throw new ApplicationException(
                    string.Format(Localizable.StrFailedToCreateVarInStruct, type, name, DisplayNameForUI));
            }
            // The flag is written as the text "True". When the argument is false, no property is
            // written at all.
            if (isJalvadorGlobal)
            {
                DBSrv.SetProperty(Container.DbClient,
                    Container.ProjectID,
                    varID,
                    (uint)IECProperty.PROPERTY_JALVADOR_GLOBAL,
                    isJalvadorGlobal.ToString());
            }
            return CreateInsertVariable(varID, binding, comment, isReadOnly, arrayMultyDimension, initialValue, isRetain, apiaccess);
        }

        public override IECObjectVariable CreateVariable(uint type, int stringLength,
            bool isInput, bool isOutput, string name, int index, VariableBinding binding,
            string comment = "", bool isReadOnly = false, string arrayMultyDimension = "",
            string initialValue = "", bool isJalvadorGlobal = false, apiaccess_t apiaccess = apiaccess_t.none, bool isRetain = false)
        {
            // Same steps as the string-type overload, with the type given as a numeric value.
            uint varID = CreateVariableCore(type, stringLength, isInput, isOutput, name, index);
            if (varID == 0)
            {
                throw new ApplicationException(
                    string.Format(Localizable.StrFailedToCreateVarInStruct, type, name, DisplayNameForUI));
            }
            if (isJalvadorGlobal)
            {
                DBSrv.SetProperty(Container.DbClient,
                    Container.ProjectID,
                    varID,
                    (uint)IECProperty.PROPERTY_JALVADOR_GLOBAL,
                    isJalvadorGlobal.ToString());
            }
            return CreateInsertVariable(varID, binding, comment, isReadOnly, arrayMultyDimension, initialValue, isRetain, apiaccess);
        }

        public override IECObjectVariable InsertFromSerialized(string serializedVar, int index)
        {
            uint varID = InsertFromSerializedCore(serializedVar, index);
            // Returns null when the database insert yields ID zero.
            if (varID != 0)
            {
                // A temporary object reads back the pasted variable's attributes, which are then
                // applied again. The null binding makes CreateInsertVariable give the copy a fresh
                // global binding at the next free index.
                var pasted = new IECObjectVariable(Container, varID, this);
                return CreateInsertVariable(varID, null, pasted.Comment, pasted.IsReadOnly, pasted.ArrayMultyDimension,
                    pasted.InitialValue, pasted.IsRetain, pasted.APIAccess);
            }
            return null;
        }

        private IECObjectVariable CreateInsertVariable(uint varID,
            VariableBinding binding, string comment = "", bool isReadOnly = false,
            string arrayMultyDimension = "", string initialValue = "", bool isRetain = false,
            apiaccess_t apiaccess = apiaccess_t.none)
        {
            // The ID is held in _newVarID only while LoadVariable runs and is reset to 0 right
            // after.
            _newVarID = varID;
            var newVar = LoadVariable(varID);
            _newVarID = 0;
            if (newVar != null)
            {
                // A supplied binding is used only if the loaded variable belongs to this group.
                // Otherwise, or with no binding, the global factory for the controller and
                // variable builds one.
                if (binding != null && CanBeOwnerOf(newVar))
                {
                    binding.ApplyTo(newVar);
                }
                else
                {
                    VariableBindingFactory factory = VariableBindingFactory.GetFactoryFor(BindingType.BIND_GLOBAL,
                        IECBindingIsSupportedBy.GetIECBindingIsSupportedBy(Container.Controller, newVar));
                    // Without a factory the variable stays unbound.
                    if (factory != null)
                    {
                        binding = factory.CreateBinding(factory.ProfileName, Container.Project.GlobalData);
                        // Takes the next free global index, so each new global gets its own slot.
                        binding.Index = Container.Project.GlobalData.NextFreeGlobalIndex;
                        binding.ApplyTo(newVar);
                    }
                }
                newVar.Comment = comment;
                newVar.IsReadOnly = isReadOnly;
                newVar.ArrayMultyDimension = arrayMultyDimension;
                newVar.InitialValue = initialValue;
                newVar.IsRetain = isRetain;
                newVar.APIAccess = apiaccess;
                // The manager is told only after all attributes are set, so it receives the
                // finished variable.
                GlobalVariablesManager.ManagerForProject(Container.Project).OnVariableAdded(newVar);
            }
            return newVar;
        }

        public override IECObjectVariable LoadVariable(uint varID, bool append = false)
        {
            // Both fields go back to 0 and true after each load. So a call made while another load
            // runs, or a call with ID 0, returns null without loading anything.
            if (_isPreviousVarIdLoaded && _varIdLoadingCurrently != varID)
            {
                _isPreviousVarIdLoaded = false;
                _varIdLoadingCurrently = varID;
                var newVar = new IECObjectVariable(Container, varID, this);
                if (!newVar.IsSystem && CanBeOwnerOf(newVar))
                {
                    if (newVar.HasBinding)
                    {
                        var binding = newVar.Binding;
                    }
                    // With append the variable goes to the end of the list; otherwise it goes to
                    // the position GetIndexOf reports for its ID.
                    if (append)
                    {
                        InsertVariable(-1, newVar);
                    }
                    else
                    {
                        InsertVariable(GetIndexOf(varID), newVar);
                    }
                    _varIdLoadingCurrently = 0;
                    _isPreviousVarIdLoaded = true;
                    // Returns the root variable of the new tree node rather than the object just
                    // built.
                    return newVar.TreeNode.RootVariable;
                }
                _varIdLoadingCurrently = 0;
                _isPreviousVarIdLoaded = true;
                return null;
            }
            return null;
        }

        public override void DeleteVariable(IECObjectVariable var)
        {
            // The manager is told before the base class deletes the variable.
            GlobalVariablesManager.ManagerForProject(Container.Project).OnVariableDeleted(var);
            base.DeleteVariable(var);
        }

        private uint _varIdLoadingCurrently;
        private bool _isPreviousVarIdLoaded = true;
    }
}
