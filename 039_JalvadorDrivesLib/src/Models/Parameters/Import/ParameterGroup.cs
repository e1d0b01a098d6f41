/*
 * Groups imported parameters under one title and moves their values between the import model and
 * the drive. It can read unknown or all values from the drive, apply selected imported values, and
 * write selected parameters back, returning those that then report an error. The parameters are
 * added as children and are also kept as a list. Import does nothing at group level.
 */
namespace Jalvador.DrivesLib.Models.Parameters.Import
{
    using Jalvador.CommunicationsLibrary;
    using System.Collections.Generic;
    using System.Linq;

    internal class ParameterGroup : GroupObjectImport
    {
        private readonly uint _id;
        private readonly string _title;

        public ParameterGroup(uint id, string title, IEnumerable<ParameterImport> parameters)
        {
            _id = id;
            _title = title;

            AddChildren(parameters);
            
            Parameters = parameters.ToList();
        }

        public override string Title { get { return _title; } }
        
        /// <summary>
        /// The description repeats the title.
        /// </summary>
        public override string Description { get { return _title; } }

        public IEnumerable<ParameterImport> Parameters { get; }
        
        public override void Apply()
        {
            // Only children whose IsSelected is true apply; null and false are both skipped.
            foreach (ItemImportBase item in Children)
            {
                if (item.IsSelected!=null)
                {
                    if (item.IsSelected.Value)
                        item.Apply();
                }
            }
        }

        public override void Import(IDataImport dataImport)
        {
        }

        public void ReadUnknownParameters(Module module,ICommunicationsContext context)
        {
            // Entries without a drive parameter are skipped, and only values whose state is
            // Unknown are collected.
            List<Parameter> parameters = Parameters
                .Where(item => item.Parameter != null && item.Parameter.Value.State == ValueState.Unknown)
                .Select(item => item.Parameter)
                .ToList();

            // When nothing matches, no read request is sent to the data link.
            if (parameters.Any())
                module.Drive.DataLink.ReadMultipleValues(parameters, context);
        }

        public void ReadAllParameters(Module module, ICommunicationsContext context)
        {
            // Reads every entry that has a drive parameter, whatever its value state, in a single
            // request.
            List<Parameter> parameters = Parameters
                .Where(item => item.Parameter != null)
                .Select(item => item.Parameter)
                .ToList();

            if (parameters.Any())
                module.Drive.DataLink.ReadMultipleValues(parameters, context);

        }
        /// <summary>
        /// Writes selected entries that have a drive parameter in one WriteMultipleValues call. It
        /// returns the written parameters that report HasError afterwards. An empty selection
        /// writes nothing and returns an empty list.
        /// </summary>
        public IEnumerable<Parameter> WrateImportedParametersToDrive(Module module, ICommunicationsContext context)
        {
            List<Parameter> parameters = Parameters
                .Where(item => item.Parameter != null && item.IsSelected != null && item.IsSelected.Value == true)
                .Select(item => item.Parameter)
                .ToList();

            if (parameters.Any())
                module.Drive.DataLink.WriteMultipleValues(parameters, context);

            return parameters.Where(p => p.HasError).ToList();
        }
    }
}
