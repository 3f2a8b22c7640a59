using Newtonsoft.Json;

namespace Circuit2.Model
{
    /// <summary>
    /// What the editor shows in the workspace: the circuit and how it is viewed. None of it is stored
    /// with the workspace settings.
    /// </summary>
    public partial class Workspace
    {
        Elements.Circuit circuit;
        ViewMode viewMode;
        Theme theme = Theme.Light;

        [JsonIgnore]
        [Utilities.InspectorIgnore]
        public Elements.Circuit Circuit {
            get { return circuit; }
            set { SetProperty (ref circuit, value); }
        }

        [JsonIgnore]
        [Utilities.InspectorIgnore]
        public ViewMode ViewMode {
            get { return viewMode; }
            set { SetProperty (ref viewMode, value); }
        }

        [JsonIgnore]
        [Utilities.InspectorIgnore]
        public Theme Theme {
            get { return theme; }
            set { SetProperty (ref theme, value); }
        }
    }
}
