using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Newtonsoft.Json;
using ProjectsLib.Common;

namespace ProjectsLib.Model.Filters
{
    /// <summary>
    /// What the project list is filtered by. The value lists come from the server and only their
    /// checked values filter; ToString() gives the filter as the server takes it, a JSON object.
    /// </summary>
    public class CamProjectFilter
    {
        public ObservableCollection<BoolString> MachineTypes { get; private set; } = new ObservableCollection<BoolString>();
        public ObservableCollection<BoolString> MachineAxes { get; private set; } = new ObservableCollection<BoolString>();
        public ObservableCollection<BoolString> ToolTypes { get; private set; } = new ObservableCollection<BoolString>();
        public ObservableCollection<BoolString> OperationTypes { get; private set; } = new ObservableCollection<BoolString>();
        public ObservableCollection<BoolString> Tags { get; private set; } = new ObservableCollection<BoolString>();
        public List<int> ProjectIds { get; private set; } = new List<int>();
        public int? OwnerCompanyId { get; set; }
        public string? Name { get; set; }
        public string? MachineName { get; set; }
        public bool ReferenceProjectsOnly { get; set; }
        public bool PersonalProjectsOnly { get; set; }

        /// <summary>
        /// Empties the value lists, so that they can be filled anew from the server.
        /// </summary>
        public void Clear()
        {
            MachineTypes.Clear();
            MachineAxes.Clear();
            ToolTypes.Clear();
            OperationTypes.Clear();
            Tags.Clear();
        }

        /// <summary>
        /// A copy whose lists and values can be changed without changing this filter. The values
        /// keep their OnCheck actions.
        /// </summary>
        public CamProjectFilter Clone()
        {
            CamProjectFilter clone = (CamProjectFilter)MemberwiseClone();
            clone.MachineTypes = Copy(MachineTypes);
            clone.MachineAxes = Copy(MachineAxes);
            clone.ToolTypes = Copy(ToolTypes);
            clone.OperationTypes = Copy(OperationTypes);
            clone.Tags = Copy(Tags);
            clone.ProjectIds = new List<int>(ProjectIds);
            return clone;
        }

        private static ObservableCollection<BoolString> Copy(ObservableCollection<BoolString> values)
        {
            return new ObservableCollection<BoolString>(values.Select(v =>
            {
                BoolString copy = new BoolString(v.Value) { Label = v.Label, Enabled = v.Enabled, Checked = v.Checked };
                copy.OnCheck = v.OnCheck;
                return copy;
            }));
        }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(new
            {
                name = Name,
                machineName = MachineName,
                machineTypes = Values(MachineTypes),
                machineAxes = Values(MachineAxes),
                toolTypes = Values(ToolTypes),
                operationTypes = Values(OperationTypes),
                tags = Values(Tags),
                projectIds = ProjectIds,
                ownerCompanyId = OwnerCompanyId,
                referenceProjectsOnly = ReferenceProjectsOnly,
                personalProjectsOnly = PersonalProjectsOnly
            });
        }

        private static IEnumerable<string> Values(ObservableCollection<BoolString> values)
        {
            return values.GetCheckedItems().Select(v => v.Value);
        }
    }
}
