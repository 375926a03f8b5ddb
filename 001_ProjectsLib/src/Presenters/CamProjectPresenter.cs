using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using ProjectsLib.Common;
using ProjectsLib.Controller.StcLibraryClient;
using ProjectsLib.Localizer;

namespace ProjectsLib.Presenters
{
    /// <summary>
    /// A project as its tile and the details pane show it. Operations and tools are shown by their
    /// localized names, tags and axes as the server gives them. The paths of the file and the
    /// previews are under {SERVER_URL}/api/v1.
    /// </summary>
    public class CamProjectPresenter : INotifyPropertyChanged
    {
        /// <summary>
        /// Shared by every presenter for its preview downloads; the sign-in sets it to a client
        /// that carries the user's token.
        /// </summary>
        public static HttpClient httpClient = new HttpClient();

        private string name;
        private string? machineName;
        private bool favorite;
        private bool isLoadingInProgress;
        private int loadingProgress;
        private byte[]? previewModel;

        public event PropertyChangedEventHandler? PropertyChanged;

        public CamProjectPresenter(CamProject project)
        {
            Project = project;
            name = project.Name;
            machineName = project.Machine?.Name;
            Operations = project.Operations.Select(o => StringsLocalizer.Localize(o.Type)).ToList();
            Tools = project.Tools.Select(t => StringsLocalizer.Localize(t.Type)).ToList();
            Tags = new ObservableCollection<string>(project.Tags.Select(t => t.Label));
            Axes = project.Machine?.Axes.ToList() ?? new List<string>();
        }

        public CamProject Project { get; }
        public int Id => Project.Id;
        public int OwnerCompanyId => Project.OwnerCompanyId;
        public string? MachineGroup => Project.Machine?.ExtendedGroup;
        public string Comment => Project.Comment;
        public List<string> Operations { get; }
        public List<string> Tools { get; }
        public ObservableCollection<string> Tags { get; }
        public List<string> Axes { get; }
        public bool Deletable { get; set; }

        public string Name
        {
            get => name;
            set => Set(ref name, value);
        }

        public string? MachineName
        {
            get => machineName;
            set => Set(ref machineName, value);
        }

        public bool Favorite
        {
            get => favorite;
            set => Set(ref favorite, value);
        }

        public bool IsLoadingInProgress
        {
            get => isLoadingInProgress;
            set => Set(ref isLoadingInProgress, value);
        }

        /// <summary>
        /// Percent of the project's upload done.
        /// </summary>
        public int LoadingProgress
        {
            get => loadingProgress;
            set => Set(ref loadingProgress, value);
        }

        /// <summary>
        /// The model's 256 px preview that loadPreview downloaded, shown by the tile.
        /// </summary>
        public byte[]? PreviewModel
        {
            get => previewModel;
            private set => Set(ref previewModel, value);
        }

        public string DownloadURL => $"/projects/{Id}/download";
        public string PreviewURL256Model => Preview("model", 256);
        public string PreviewURL512Model => Preview("model", 512);
        public string PreviewURL256Model1 => Preview("model1", 256);
        public string PreviewURL512Model1 => Preview("model1", 512);
        public string PreviewURL256Model2 => Preview("model2", 256);
        public string PreviewURL512Model2 => Preview("model2", 512);
        public string PreviewURL256Machine => Preview("machine", 256);
        public string PreviewURL512Machine => Preview("machine", 512);
        public string PreviewURL256Machine1 => Preview("machine1", 256);
        public string PreviewURL512Machine1 => Preview("machine1", 512);
        public string PreviewURL256Machine2 => Preview("machine2", 256);
        public string PreviewURL512Machine2 => Preview("machine2", 512);

        /// <summary>
        /// Downloads the tile's preview and waits for it; a failed download is logged and leaves
        /// the tile without a preview.
        /// </summary>
        public void loadPreview()
        {
            try
            {
                PreviewModel = httpClient.GetByteArrayAsync(PublicConstants.SERVER_URL + "/api/v1" + PreviewURL256Model).Result;
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
        }

        private string Preview(string image, int size) => $"/projects/{Id}/previews/{image}/{size}";

        private void Set<T>(ref T field, T value, [CallerMemberName] string property = "")
        {
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }
    }
}
