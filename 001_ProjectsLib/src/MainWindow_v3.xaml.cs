/*
 * Runs the main window of a project library browser: it signs in, loads the filter choices and
 * pages of projects from the library server, shows the projects as tiles, and lets the user
 * inspect, edit, favourite, upload, download, delete or open a project. Filter changes, searches
 * and project type switches lead to ReloadAllProjects, which cancels the previous load and fetches
 * page 0. Scrolling, resizing and pinning call LoadNextPage for later pages. The two share the
 * nextPageLoadingInProgress flag and the reloadProjectCancellationToken source to coordinate. Work
 * done on worker threads posts its changes to Projects and to controls through the Dispatcher.
 */
using System.Collections.ObjectModel;
using System.Drawing;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Imaging;
using ProjectsLib.Controller.StcLibraryClient;
using ProjectsLib.Controller.Client;
using ProjectsLib.Helpers;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using Microsoft.Win32;
using Microsoft.WindowsAPICodePack.Dialogs;
using ProjectsLib.Model;
using ProjectsLib.Model.Filters;
using ProjectsLib.Model.User;
using ProjectLibsUserControls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using ProjectsLib.Common;
using System.Threading;
using System.Threading.Tasks;
using System.IO;
using System.Windows.Input;
using ProjectsLib.Extentions;
using System.Windows.Media;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;
using Binding = System.Windows.Data.Binding;
using ProjectsLib.Localizer;
using System.Windows.Interop;
using System.Diagnostics;
using static ProjectsLib.App;
using System.Windows.Media.TextFormatting;
using System.Reflection;

namespace ProjectsLib
{
    /// <summary>
    /// Логика взаимодействия для MainWindow.xaml
    /// </summary>
    public partial class MainWindow_v3 : MetroWindow
    {

        /// <summary>
        /// Clears the log, hands off to an already running instance if there is one, scales the
        /// window size, binds the tile list to Projects, hides the edit buttons outside CAM mode
        /// and starts the first load without waiting for it.
        /// </summary>
        public MainWindow_v3()
        {
            Logger.Clear();
            Logger.Log("MainWindow_v3()");
            // If another copy of the program is running, that copy is brought to the front and
            // this application is asked to shut down.
            if (ProcessHelper.IsAnotherInstanceRunning())
            {
                ProcessHelper.FocusProcess(null, true);
                Application.Current.Shutdown();
            }
            InitializeComponent();
            // The size from XAML is divided by the DPI scale so the window keeps the same size in
            // physical pixels. For example, at 144 DPI the scale is 1.5, so a declared height of
            // 900 becomes 600 units, which the screen draws as 900 pixels.
            Height /= GetScreenDpi().Item2; //divide by screen dpi y scale
            Width /= GetScreenDpi().Item1; //divide by screen dpi x scale
            // Once bound here, Projects may only be changed on the UI thread, so background loads
            // add to it through Dispatcher.BeginInvoke.
            ProjectsTiles.ItemsSource = Projects;
            CheckMode();
            Logger.Log("Authorize");
            // FirstLoad is async void, so the constructor returns before authorization and the
            // first page are done; reallyFirst also lets it apply rounded window corners.
            FirstLoad(true);
        }

        /// <summary>
        /// Reads the system DPI from the non-public static DpiX and Dpi properties of
        /// SystemParameters by reflection, and turns each into a scale relative to 96 DPI, the WPF
        /// baseline. For example, 120 DPI gives 1.25 and 96 gives 1.0. The tuple is ordered (x, y).
        /// </summary>
        private (double, double) GetScreenDpi()
        {
            PropertyInfo dpiXProperty = typeof(SystemParameters).GetProperty("DpiX", BindingFlags.NonPublic | BindingFlags.Static);
            PropertyInfo dpiYProperty = typeof(SystemParameters).GetProperty("Dpi", BindingFlags.NonPublic | BindingFlags.Static);

            double dpiX = (int)dpiXProperty.GetValue(null, null) / 96d;
            double dpiY = (int)dpiYProperty.GetValue(null, null) / 96d;

            return (dpiX, dpiY);
        }

        /// <summary>
        /// Signs the user in and supplies the authorized HttpClient and the user's login, role and
        /// company. Every server client in this window is built from its GetAuthorizedHttpClient.
        /// </summary>
        private Controller.Authorizer.Authorizer authorizer = new Controller.Authorizer.Authorizer();
        /// <summary>
        /// The live filter. Its ToString() output is passed as the filter argument of the list and
        /// count requests, and the drop-down counts work on clones of it.
        /// </summary>
        private CamProjectFilter Filter = new CamProjectFilter();
        /// <summary>
        /// Tiles shown in ProjectsTiles, in display order. Each full reload clears it, page loads
        /// append to it, and uploads insert placeholders at index 0.
        /// </summary>
        private ObservableCollection<Presenters.CamProjectPresenter> Projects = new ObservableCollection<Presenters.CamProjectPresenter>();
        /// <summary>
        /// Shared by ReloadAllProjects and LoadNextPage. Each load cancels the current source and
        /// stores a new one, so a load that is still running sees its own captured source cancelled
        /// and stops adding tiles.
        /// </summary>
        private CancellationTokenSource reloadProjectCancellationToken = new CancellationTokenSource();
        /// <summary>
        /// Debounce source for the search box: each text change cancels the pending delayed search
        /// and starts a new one.
        /// </summary>
        private CancellationTokenSource startSearchCancellationToken = new CancellationTokenSource();
        /// <summary>
        /// Cancels the preview downloads of the previously selected project; it is replaced on each
        /// tile click.
        /// </summary>
        private CancellationTokenSource downloadPreviewCancellationToken = new CancellationTokenSource();

        /// <summary>
        /// Ids of the user's favourite projects. ReloadFavorites fills it from the server and the
        /// favourite star handlers keep it in step. It is used to mark tiles as favourites and, on
        /// the Favorites tab, as the id filter.
        /// </summary>
        private List<int> favoriteProjectIds = new List<int>();

        /// <summary>
        /// When true, the next SearchTextBox change is ignored once and the flag is reset.
        /// </summary>
        private bool blockSearchTextChangedEvent = false;
        /// <summary>
        /// Choices of the project type box. FilterProjectTypes_SelectionChanged relies on this
        /// index order: 0 all, 1 favourites, 2 recommended, 3 personal, 4 popular.
        /// </summary>
        private List<string> ProjectTypes = new List<string>()
        {
            StringsLocalizer.Localize("All projects"),
            StringsLocalizer.Localize("Favorites"),
            StringsLocalizer.Localize("Recommended"),
            StringsLocalizer.Localize("Personal projects"),
            StringsLocalizer.Localize("Popular"),
        };
        /// <summary>
        /// Last page received from the server, or null while a reload is starting. LoadNextPage
        /// asks for its page number plus one and stops once the page is marked Last.
        /// </summary>
        private PageCamProject? curPage;
        /// <summary>
        /// Set on the Favorites tab; ReloadAllProjects then fills Filter.ProjectIds from
        /// favoriteProjectIds.
        /// </summary>
        private bool showOnlyFavorites = false;
        /// <summary>
        /// Set on the Popular tab; page requests then pass a null sort instead of id descending.
        /// </summary>
        private bool showOnlyPopular = false;

        /// <summary>
        /// Windows DWM call. With PreserveSig set to false, a failing HRESULT is raised as an
        /// exception instead of being returned, which is why FirstLoad wraps the call in a try
        /// block.
        /// </summary>
        [DllImport("dwmapi.dll", CharSet = CharSet.Unicode, PreserveSig = false)]
        internal static extern void DwmSetWindowAttribute(IntPtr hwnd, DWMWINDOWATTRIBUTE attribute, ref DWM_WINDOW_CORNER_PREFERENCE pvAttribute, uint cbAttribute);
        public enum DWMWINDOWATTRIBUTE : int
        {
            DWMWA_WINDOW_CORNER_PREFERENCE = 33
        }
        public enum DWM_WINDOW_CORNER_PREFERENCE : int
        {
            DWMWCP_DEFAULT = 0,
            DWMWCP_DONOTROUND = 1,
            DWMWCP_ROUND = 2,
            DWMWCP_ROUNDSMALL = 3
        }

        /// <summary>
        /// Asks Windows to draw this window with rounded corners. EnsureHandle creates the native
        /// handle if the window has not been shown yet. The size passed is 4 bytes, the size of the
        /// int-backed preference value.
        /// </summary>
        private void makeCornenrsRounded()
        {
            IntPtr hWnd = new System.Windows.Interop.WindowInteropHelper(Window.GetWindow(this)).EnsureHandle();
            DWMWINDOWATTRIBUTE attribute = DWMWINDOWATTRIBUTE.DWMWA_WINDOW_CORNER_PREFERENCE;
            DWM_WINDOW_CORNER_PREFERENCE preference = DWM_WINDOW_CORNER_PREFERENCE.DWMWCP_ROUND;
            DwmSetWindowAttribute(hWnd, attribute, ref preference, sizeof(uint));
        }


        /// <summary>
        /// Writes the status line. With loading set, it shows a loading message and ignores the
        /// count; otherwise it shows the localized found text and the count, so 42 gives a line
        /// ending in ': 42'.
        /// </summary>
        private void WriteFoundCount(long projectsCount, bool loading = false)
        {
            if(loading)
            {
                StatusTextBlock.Text = StringsLocalizer.Localize("Loading") + " " + StringsLocalizer.Localize("projects").ToLower() + "..";
                return;
            }
            StatusTextBlock.Text = StringsLocalizer.Localize("Found") + " " + StringsLocalizer.Localize("projects").ToLower() + ": " + projectsCount.ToString();
        }

        /// <summary>
        /// Fetches strings through the given delegate, drops null and empty entries, upper-cases
        /// them if asked, and sorts them with the default string comparer. ExtraSortFunc may then
        /// reorder the list in place, and a full re-sort there replaces the default order except
        /// where its comparer reports ties.
        /// </summary>
        private async Task<List<string>> GetValues(StcLibraryClient Client, Func<Task<ICollection<string>>> ObtainValuesDelegate, bool ForceUpperCase, Action<List<string>>? ExtraSortFunc = null)
        {
            ICollection<string> Values = await ObtainValuesDelegate();
            List<string> Result = new List<string>();
            foreach (string Value in Values)
            {
                if (Value != null && Value.Length > 0)
                {
                    if (ForceUpperCase)
                    {
                        Result.Add(Value.ToUpper());
                    }
                    else
                    {
                        Result.Add(Value);
                    }
                }
            }
            Result.Sort();
            if (ExtraSortFunc != null)
            {
                ExtraSortFunc(Result);
            }
            return Result;
        }

        /// <summary>
        /// Adds each value to Target as a BoolString. The action given to each entry re-splits
        /// Target into unchecked entries for the drop-down button and checked entries for the chip
        /// list, sets the entry's label to its localized text and reloads the projects. Once
        /// filled, the button gets the unchecked entries and is enabled.
        /// </summary>
        private void FillFilterComponents(List<string> Values, ObservableCollection<BoolString> Target, DropDownButton Button, ItemsControl Items)
        {
            foreach (string Value in Values)
            {
                Target.Add(new BoolString(
                    Value,
                    new Action<BoolString>(async (val) =>
                    {
                        Button.ItemsSource = Target.GetUnCheckedItems();
                        Items.ItemsSource = Target.GetCheckedItems();
                        val.Label = StringsLocalizer.Localize(val.Value);
                        await ReloadAllProjects();
                    })
                ));
            }
            Button.ItemsSource = Target.GetUnCheckedItems();
            Button.IsEnabled = true;
        }

        /// <summary>
        /// Replaces favoriteProjectIds with the server's list. Because it is async void, callers
        /// carry on before the list arrives, so a load started right after may still see the old
        /// list.
        /// </summary>
        private async void ReloadFavorites()
        {
            ICollection<int> favorites = await StcLibraryClientFactory.CreateClient(PublicConstants.SERVER_URL, authorizer.GetAuthorizedHttpClient()).FavoriteProjectIdsAsync();
            favoriteProjectIds.Clear();
            foreach (int favorite in favorites)
            {
                favoriteProjectIds.Add(favorite);
            }
        }

        /// <summary>
        /// Rebuilds the filter choices from the server. It clears Filter and fills the axes, tool
        /// types, operation types and tags through GetValues and FillFilterComponents, then fills
        /// the owner and machine type combo boxes. Each control is enabled only after its values
        /// are in.
        /// </summary>
        private async Task ReloadFilter()
        {
            Filter.Clear();
            StcLibraryClient libClient = StcLibraryClientFactory.CreateClient(PublicConstants.SERVER_URL, authorizer.GetAuthorizedHttpClient());

            // Axes are upper-cased and ordered by length, then the common axis names are moved to
            // the front in the order of beAtTheBeginning. For example, [B, X, Z1, A] becomes [X,
            // A, B, Z1].
            var MachineAxesList = await GetValues(libClient, libClient.GetMachineAxesAsync, true, (list) =>
            {
                list.Sort(delegate (string a, string b) { return a.Length.CompareTo(b.Length); }); //first of all, short values to form more contrast tags
                string[] beAtTheBeginning = { "X", "Y", "Z", "A", "B", "C", "E1", "E2", "E3", "U", "W" };
                // Walking the array from its end and inserting each found name at index 0 leaves
                // the found names at the front in the array's own order: for [B, X, A, Z1] the
                // moves are B, then A, then X.
                for (int i = beAtTheBeginning.Length - 1; i >= 0; i--)
                {
                    string item = beAtTheBeginning[i];
                    if (list.Contains(item))
                    {
                        list.Remove(item);
                        list.Insert(0, item);
                    }
                }
            });
            FillFilterComponents(MachineAxesList, Filter.MachineAxes, FilterAxesDropDown, FilterAxesItems);

            Logger.Log("Filters loaded axes: " + Filter.MachineAxes.Count);

            // For tool types, operation types and tags, the extra sort compares localized text, so
            // each list is ordered as the user reads it rather than by raw server value.
            var ToolTypeList = await GetValues(libClient, libClient.GetToolTypesAsync, false, (list) =>
            {
                list.Sort(delegate (string a, string b) { return StringsLocalizer.Localize(a).CompareTo(StringsLocalizer.Localize(b)); });
            });
            FillFilterComponents(ToolTypeList, Filter.ToolTypes, FilterToolsDropDown, FilterToolsItems);

            var OperationTypeList = await GetValues(libClient, libClient.GetOperationTypesAsync, false, (list) =>
            {
                list.Sort(delegate (string a, string b) { return StringsLocalizer.Localize(a).CompareTo(StringsLocalizer.Localize(b)); });
            });
            FillFilterComponents(OperationTypeList, Filter.OperationTypes, FilterOperationsDropDown, FilterOperationsItems);

            var TagsList = await GetValues(libClient, libClient.GetTagsAsync, false, (list) =>
            {
                list.Sort(delegate (string a, string b) { return StringsLocalizer.Localize(a).CompareTo(StringsLocalizer.Localize(b)); });
            }); 
            FillFilterComponents(TagsList, Filter.Tags, FilterTagsDropDown, FilterTagsItems);

            // Owners arrive as company ids. Each id is turned into a name through CompanyIdCache,
            // the names are sorted and placed after the 'Any dealer' entry at index 0, which
            // FilterOwner_SelectionChanged treats as no owner filter.
            var OwnersIds = await libClient.GetProjectOwnerCompaniesAsync();
            List<string> OwnerList = new List<string>();
            foreach (int id in OwnersIds) 
            {
                OwnerList.Add(CompanyIdCache.GetCompany(id, authorizer.GetAuthorizedHttpClient()));
            }
            OwnerList.Sort();
            OwnersCollection.Clear();
            OwnersCollection.Add(new BoolString("Any dealer"));

            foreach (string s in OwnerList)
            {
                BoolString bs = new BoolString(s);
                bs.Label = StringsLocalizer.Localize(s);
                OwnersCollection.Add(bs);
            }
            FilterOwner.ItemsSource = OwnersCollection;
            FilterOwner.IsEnabled = true;

            // Machine types drop empty values as GetValues does, are sorted, and are placed after
            // the 'Any' entry at index 0.
            var MachineTypeList = libClient.GetMachineExtendedGroupsAsync().Result;
            List<string> finalList = new List<string>();
            foreach (string item in MachineTypeList)
            {
                if (item != null && item.Length > 0)
                {
                    finalList.Add(item);
                }
            }
            finalList.Sort();
            MachineTypesCollection.Clear();
            MachineTypesCollection.Add(new BoolString("Any"));
            foreach (string item in finalList)
            {
                BoolString bs = new BoolString(item);
                bs.Label = StringsLocalizer.Localize(item);
                // When PREDEFINED_MACHINETYPES has entries, only the types named there (compared
                // ignoring case) are listed, and they start checked; other server types are left
                // out. When it is null or empty, all types are listed.
                if(PublicConstants.PREDEFINED_MACHINETYPES != null && PublicConstants.PREDEFINED_MACHINETYPES.Length > 0)
                {
                    bool isOurs = false;
                    foreach (string machType in PublicConstants.PREDEFINED_MACHINETYPES)
                    {
                        if(machType.ToLower().Equals(item.ToLower()))
                        {
                            isOurs = true;
                            bs.Checked = true;
                            break;
                        }
                    }
                    if(!isOurs)
                    {
                        continue; //skip the unwanted type
                    }
                }
                MachineTypesCollection.Add(bs);
            }
            FilterMachineType.ItemsSource = MachineTypesCollection;
            FilterMachineType.IsEnabled = true;
        }

        /// <summary>
        /// Selects a tile as if it had been clicked. The container's template is applied so the
        /// named projectTile inside it can be found; the tile is then marked selected and
        /// ProjectTile_Clicked shows its details.
        /// </summary>
        private void SimulateTileClick(ContentPresenter contentPresenter)
        {
            contentPresenter.ApplyTemplate();
            selectedTile = contentPresenter.ContentTemplate.FindName("projectTile", contentPresenter) as ProjectTile;
            selectedTile.Selected = true;
            ProjectTile_Clicked(selectedTile, null);
        }

        /// <summary>
        /// ContainerFromIndex returns null for an index whose container has not been generated yet.
        /// </summary>
        private void SimulateTileClick(int index)
        {
            ContentPresenter contentPresenter = (ContentPresenter)ProjectsTiles.ItemContainerGenerator.ContainerFromIndex(index);
            SimulateTileClick(contentPresenter);
        }

        /// <summary>
        /// Item form, used after a reupload to select the tile of the replacement presenter.
        /// </summary>
        private void SimulateTileClick(Presenters.CamProjectPresenter presenter)
        {
            ContentPresenter contentPresenter = (ContentPresenter)ProjectsTiles.ItemContainerGenerator.ContainerFromItem(presenter);
            SimulateTileClick(contentPresenter);
        }

        /// <summary>
        /// Makes sure the predefined machine types are in the filter before a load. It adds them,
        /// checked, only when Filter.MachineTypes is empty, so a type the user picked is kept,
        /// while choosing 'Any' empties the list and the next load falls back to the predefined
        /// types.
        /// </summary>
        private void EnsurePredefinedFilterValues()
        {
            if (PublicConstants.PREDEFINED_MACHINETYPES != null && PublicConstants.PREDEFINED_MACHINETYPES.Length > 0 && Filter.MachineTypes.Count == 0)
            {
                foreach (string machType in PublicConstants.PREDEFINED_MACHINETYPES)
                {
                    BoolString bs = new BoolString(machType);
                    bs.Label = StringsLocalizer.Localize(machType);
                    bs.Checked = true;
                    Filter.MachineTypes.Add(bs);
                }
            }
        }

        /// <summary>
        /// Starts a new list from page 0 with the current filter. It ends any edit, clears the
        /// tiles, cancels the previous reload or page load through the shared source, sets the id
        /// filter, and builds the page's tiles on a worker thread. With forceIdSearch,
        /// Filter.ProjectIds stays as DoSearch set it; otherwise the ids are reset and, on the
        /// Favorites tab, refilled from favoriteProjectIds.
        /// </summary>
        private async Task ReloadAllProjects(bool forceIdSearch = false)
        {
            EnsurePredefinedFilterValues();
            StopEditProject(false);
            Projects.Clear();
            WriteFoundCount(0, true);
            // Until the new page arrives, LoadNextPage returns at once because curPage is null.
            curPage = null;
            // Held until the first page is in, so that no next page is asked for meanwhile.
            nextPageLoadingInProgress = true;
            reloadProjectCancellationToken.Token.ThrowIfCancellationRequested();
            // Cancelling here makes any running reload or page load see its captured source as
            // cancelled, so it stops adding tiles to the list cleared above.
            reloadProjectCancellationToken.Cancel(true);
            reloadProjectCancellationToken = new CancellationTokenSource();
            Logger.Log("new token");
            if (!forceIdSearch)
            {
                Filter.ProjectIds.Clear();
                if(showOnlyFavorites)
                {
                    foreach (int item in favoriteProjectIds)
                    {
                        Filter.ProjectIds.Add(item);
                    }
                }
            }

            bool cancelled = false;
            try
            {
                // The page is fetched and built on a worker thread, which waits for the request
                // with Result. The inner handler catches and logs every exception, including the
                // OperationCanceledException thrown on cancellation, so the outer catch sees only
                // a task that was cancelled before it started.
                await Task.Run(() =>
                {
                    try
                    {
                        // The source is read once when the task starts and later checks use this
                        // copy, so a newer reload that replaces the field cancels this load
                        // without being affected by it.
                        CancellationTokenSource cachedToken = reloadProjectCancellationToken;
                        StcLibraryClient libClient = StcLibraryClientFactory.CreateClient(PublicConstants.SERVER_URL, authorizer.GetAuthorizedHttpClient());
                        // The default order is by id, descending.
                        IEnumerable<string> SortBy = new List<string> { "id", "desc" };
                        if (showOnlyPopular)
                        {
                            SortBy = null; //it's a kind of default server filter that shows only Popular projects
                        }
                        Task<Controller.StcLibraryClient.PageCamProject> RequestPage = libClient.AllPaginatedAsync(0, PublicConstants.PageSize, Filter.ToString(), SortBy, cachedToken.Token);
                        if (!cachedToken.IsCancellationRequested)
                        {
                            curPage = RequestPage.Result;
                            Logger.Log("Load page");
                        } else
                        {
                            cancelled = true;
                            throw new OperationCanceledException("Cancelled");
                        }

                        Logger.Log("Loaded: " + RequestPage.Result.TotalElements.ToString());
                        Logger.Log("Token cancelled: " + cachedToken.IsCancellationRequested.ToString());

                        // The count is shown as soon as the page arrives, before the tiles are
                        // built.
                        Dispatcher.BeginInvoke(delegate ()
                        {
                            if (curPage != null)
                            {
                                WriteFoundCount(curPage.TotalElements);

                            }
                        });

                        if (cachedToken.IsCancellationRequested)
                        {
                            throw new OperationCanceledException("Cancelled");
                        }

                        Logger.Log("Fill page");
                        if (curPage != null)
                        {
                            bool first = true;
                            foreach (CamProject project in curPage.Content)
                            {
                                
                                // Only dealers get deletable tiles.
                                Presenters.CamProjectPresenter presenter = new Presenters.CamProjectPresenter(project)
                                {
                                    Deletable = authorizer.User.Role == UserRole.DEALER
                                };

                                // The favourite flag comes from favoriteProjectIds as it stands at
                                // this moment.
                                foreach (int favId in favoriteProjectIds)
                                {
                                    if (project.Id == favId)
                                    {
                                        presenter.Favorite = true;
                                        break;
                                    }
                                }

                                if (cachedToken.IsCancellationRequested)
                                {
                                    throw new OperationCanceledException("Cancelled");
                                }
                                // The preview loads on the worker thread before the tile is
                                // posted, so the list grows one finished tile at a time.
                                presenter.loadPreview();
                                if (cachedToken.IsCancellationRequested)
                                {
                                    throw new OperationCanceledException("Cancelled");
                                }

                                // The add is posted to the UI thread and the source is checked
                                // again there, because a reload may start between posting and
                                // running.
                                Dispatcher.BeginInvoke(delegate ()
                                {
                                    if (!cachedToken.IsCancellationRequested)
                                    {
                                        Projects.Add(presenter);
                                    }
                                });
                                if (cachedToken.IsCancellationRequested)
                                {
                                    throw new OperationCanceledException("Cancelled");
                                }
                                // The first tile of the page is selected once it has been posted.
                                // Posts made with BeginInvoke at the same priority run in order,
                                // so the add has run by the time this runs.
                                if(first)
                                {
                                    first = false;
                                    Dispatcher.BeginInvoke(delegate ()
                                    {
                                        if(!cachedToken.IsCancellationRequested)
                                        {
                                            if(ProjectsTiles.Items.Count > 0)
                                            {
                                                if(selectedTile != null)
                                                {
                                                    selectedTile.Selected = false;
                                                }
                                                SimulateTileClick(0);
                                            }
                                        }
                                    });
                                }
                            }
                        }
                        Logger.Log("Projects loaded: " + Projects.Count.ToString());
                    }
                    catch (Exception exc)
                    {
                        Logger.Log(exc.Message);
                    }
                }, reloadProjectCancellationToken.Token);
            }
            catch (OperationCanceledException exc)
            {
                cancelled = true;
                Logger.Log(exc.Message);
            }
            // Released whether the load completed, failed or was cancelled, so scrolling can start
            // the next page again.
            nextPageLoadingInProgress = false;
        }

        /// <summary>
        /// Counts the projects that match a filter by asking for page 0 with a page size of 1 and
        /// reading TotalElements. It first rewrites the given filter's ProjectIds: they are
        /// cleared, then filled with the favourites when favoritesOnly is set. Any error is logged
        /// and the count is 0.
        /// </summary>
        private async Task<long> GetProjectCountAsync(CamProjectFilter filter, bool favoritesOnly)
        {
            filter.ProjectIds.Clear();
            if (favoritesOnly)
            {
                foreach (int item in favoriteProjectIds)
                {
                    filter.ProjectIds.Add(item);
                }
            }
            long res = 0;

            try
            {
                await Task.Run(() =>
                {
                    try
                    {
                        Task<Controller.StcLibraryClient.PageCamProject> RequestPage = StcLibraryClientFactory.CreateClient(PublicConstants.SERVER_URL, authorizer.GetAuthorizedHttpClient()).AllPaginatedAsync(0, 1, filter.ToString());

                        if (RequestPage?.Result != null)
                        {
                            res = RequestPage.Result.TotalElements;
                        }
                    }
                    catch (Exception exc)
                    {
                        Logger.Log(exc.Message);
                    }
                });
            }
            catch (OperationCanceledException)
            {
                //make nothing
            }

            return res;
        }

        /// <summary>
        /// Switches the details pane into edit mode: each shown value is copied into its editor,
        /// the display control is collapsed and the editor shown. It reads the project from
        /// selectedTile, so a tile must be selected.
        /// </summary>
        private void StartEditProject()
        {
            Presenters.CamProjectPresenter Presenter = (Presenters.CamProjectPresenter)selectedTile.Data;
            ProjectEditButtonsPanel.Visibility = Visibility.Collapsed;
            ProjectEditSaveCancelPanel.Visibility = Visibility.Visible;

            ProjectNameEdit.Text = ProjectName.Text;
            ProjectName.Visibility = Visibility.Collapsed;
            ProjectNameEdit.Visibility = Visibility.Visible;

            ProjectRecomended.IsChecked = ProjectRecommendedIcon.Visibility.ToBoolean();
            ProjectRecommendedIcon.Visibility = Visibility.Collapsed;

            // These indexes must match the order of ProjectVisibilityEdit's items and the numeric
            // CamProjectVisibility values, because SaveProjectEditButton_Click casts the selected
            // index straight back to the enum.
            if(Presenter.Project.Visibility == CamProjectVisibility.Private)
            {
                ProjectVisibilityEdit.SelectedIndex = 0;
            }
            else if(Presenter.Project.Visibility == CamProjectVisibility.Customers)
            {
                ProjectVisibilityEdit.SelectedIndex = 1;
            }
            else if (Presenter.Project.Visibility == CamProjectVisibility.Public)
            {
                ProjectVisibilityEdit.SelectedIndex = 2;
            }
            else //personal
            {
                ProjectVisibilityEdit.SelectedIndex = 3;
            }

            ProjectVisibilityPanel.Visibility = Visibility.Collapsed;
            ProjectVisibilityEdit.Visibility = Visibility.Visible;

            ProjectMachineNameEdit.Text = ProjectMachineName.Text;
            ProjectMachineName.Visibility = Visibility.Collapsed;
            ProjectMachineNameEdit.Visibility = Visibility.Visible;

            // Only admins may change the recommended flag.
            ProjectRecomenndedPanel.Visibility = (authorizer.User.Role == UserRole.ADMIN).ToVisibility();

            ProjectTutorialPanel.Visibility = Visibility.Visible;
            ProjectTutorial.Visibility = Visibility.Collapsed;
            ProjectTutorialEdit.Visibility = Visibility.Visible;

            ProjectDescriptionEdit.Text = ProjectDescription.Text;

            ProjectDescriptionPanel.Visibility = Visibility.Visible;
            ProjectDescription.Visibility = Visibility.Collapsed;
            ProjectDescriptionEdit.Visibility = Visibility.Visible;

            ProjectTagsPanel.Visibility = Visibility.Visible;
            ProjectTagsShowPanel.Visibility = Visibility.Collapsed;
            ProjectTagsEditPanel.Visibility = Visibility.Visible;

            // The tag editor offers every tag known to the filter, with the project's own tags
            // checked (compared ignoring case). Each entry's action refreshes the checked and
            // unchecked lists when it changes.
            selectedProjectTags.Clear();
            foreach (BoolString tag in Filter.Tags)
            {
                BoolString boolString = MakeProjectTagsEditBoolString(tag.Value, selectedProjectTags);
                foreach(string tg in Presenter.Tags)
                {
                    if(tg.ToLower().Equals(tag.ToString().ToLower()))
                    {
                        boolString.Checked = true;
                    }
                }
                selectedProjectTags.Add(boolString);
            }
            UpdateProjectTagsEditSources(selectedProjectTags);
        }

        /// <summary>
        /// Leaves edit mode. With save set, the edited name, recommended flag, visibility, machine
        /// name and description are first copied to the display controls; without it, the edits are
        /// dropped. Either way the editors are hidden and the tutorial, description and tags panels
        /// are shown according to their content.
        /// </summary>
        private void StopEditProject(bool save)
        {
            ProjectEditButtonsPanel.Visibility = Visibility.Visible;
            ProjectEditSaveCancelPanel.Visibility = Visibility.Collapsed;

            if (save)
            {
                ProjectName.Text = ProjectNameEdit.Text;
            }
            ProjectName.Visibility = Visibility.Visible;
            ProjectNameEdit.Visibility = Visibility.Collapsed;

            if (save)
            {
                ProjectRecommendedIcon.Visibility = ProjectRecomended.IsChecked.Value.ToVisibility();
            }

            // The index order is the same as in StartEditProject: 0 private, 1 my customers, 2
            // public, 3 personal.
            if (save)
            {
                if(ProjectVisibilityEdit.SelectedIndex == 0)
                {
                    ProjectVisibility.Text = StringsLocalizer.Localize("Private");
                    ProjectVisibilityIcon.Kind = MahApps.Metro.IconPacks.PackIconMaterialKind.Lock;
                }
                else if(ProjectVisibilityEdit.SelectedIndex == 1)
                {
                    ProjectVisibility.Text = StringsLocalizer.Localize("My customers");
                    ProjectVisibilityIcon.Kind = MahApps.Metro.IconPacks.PackIconMaterialKind.AccountOutline;
                }
                else if (ProjectVisibilityEdit.SelectedIndex == 2)
                {
                    ProjectVisibility.Text = StringsLocalizer.Localize("Public");
                    ProjectVisibilityIcon.Kind = MahApps.Metro.IconPacks.PackIconMaterialKind.BookOpenPageVariantOutline;
                }
                else //personal
                {
                    ProjectVisibility.Text = StringsLocalizer.Localize("Personal");
                    ProjectVisibilityIcon.Kind = MahApps.Metro.IconPacks.PackIconMaterialKind.Account;
                }
            } 

            ProjectVisibilityPanel.Visibility = Visibility.Visible;
            ProjectVisibilityEdit.Visibility = Visibility.Collapsed;

            if (save)
            {
                ProjectMachineName.Text = ProjectMachineNameEdit.Text;
            }
            ProjectMachineName.Visibility = Visibility.Visible;
            ProjectMachineNameEdit.Visibility = Visibility.Collapsed;

            ProjectRecomenndedPanel.Visibility = Visibility.Collapsed;

            ProjectTutorial.Visibility = Visibility.Visible;
            ProjectTutorialEdit.Visibility = Visibility.Collapsed;
            // SelectProject writes the tutorial into ProjectTutorialEdit, so outside editing this
            // follows the selected project's tutorial.
            ProjectTutorialPanel.Visibility = (ProjectTutorialEdit.Text.Length > 0).ToVisibility();

            if (save)
            {
                ProjectDescription.Text = ProjectDescriptionEdit.Text;
            }
            ProjectDescription.Visibility = Visibility.Visible;
            ProjectDescriptionEdit.Visibility = Visibility.Collapsed;

            ProjectDescriptionPanel.Visibility = (ProjectDescriptionEdit.Text.Length > 0).ToVisibility();

            ProjectTagsEditPanel.Visibility = Visibility.Collapsed;
            ProjectTagsShowPanel.Visibility = Visibility.Visible;

            // The tags panel follows whether selectedProjectTags has any entries.
            if (selectedProjectTags.Count > 0)
            {
                ProjectTagsPanel.Visibility = Visibility.Visible;
            } else
            {
                ProjectTagsPanel.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Clears each given image so that the previous project's previews do not stay on screen
        /// while the new ones download.
        /// </summary>
        private void ClearImages(params System.Windows.Controls.Image[] Images)
        {
            foreach (System.Windows.Controls.Image Image in Images)
            {
                Image.Source = null;
            }
        }

        /// <summary>
        /// Starts one download for each (url, image, border) entry; each runs on its own, and they
        /// may finish in any order.
        /// </summary>
        private void LoadUrlsToImages(params (string, System.Windows.Controls.Image, Border)[] UrlImages)
        {
            foreach (var (Url, Image, Border) in UrlImages)
            {
                LoadUrlToImage(Url, Image, Border);
            }
        }
        /// <summary>
        /// Downloads an image with the authorized client and shows it. When a border is given, the
        /// colour of the image's top-left pixel becomes the border's background, so the space
        /// around the preview matches its edge. A new tile click cancels
        /// downloadPreviewCancellationToken, which ends the download here as a
        /// TaskCanceledException that is only logged; other errors are logged too.
        /// </summary>
        private async void LoadUrlToImage(string UrlEnd, System.Windows.Controls.Image Image, Border? BorderForBackground = null)
        {  
             string fullFilePath = UrlEnd;
             using HttpClient client = authorizer.GetAuthorizedHttpClient();
            BitmapImage? PreviewImage = null;
            byte[]? imageBytes = null;
            try
            {
                imageBytes = await client.GetByteArrayAsync(new Uri(fullFilePath), downloadPreviewCancellationToken.Token);
                if (imageBytes != null)
                {
                    PreviewImage = new BitmapImage();
                    PreviewImage.BeginInit();
                    PreviewImage.StreamSource = new MemoryStream(imageBytes);
                    PreviewImage.EndInit();
                    Image.Source = PreviewImage;
                    if (BorderForBackground != null)
                    {
                        Bitmap imgBaseBitmap = BitMapHelper.BitmapImage2Bitmap(PreviewImage);
                        System.Drawing.Color targetPixelColor = imgBaseBitmap.GetPixel(0, 0);

                        BorderForBackground.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(targetPixelColor.A, targetPixelColor.R, targetPixelColor.G, targetPixelColor.B));
                    }
                }
            }
            catch(TaskCanceledException)
            {
                Logger.Log("Preview downloading task has been cancelled, url - " + fullFilePath);
            } catch(Exception exc)
            {
                Logger.Error(exc);
            }
        }

        /// <summary>
        /// Fills the details pane for a project. It closes any edit, resets the copy-id link, sets
        /// edit rights by role, shows each optional section according to its content, and starts
        /// the size query and the twelve preview downloads. A null target changes nothing.
        /// </summary>
        private void SelectProject(Presenters.CamProjectPresenter? Target)
        {
            if (Target == null)
            {
                return;
            }
            StopEditProject(false);
            CopyIDLink.Visibility = Visibility.Collapsed;
            IconCopyID.Visibility = Visibility.Visible;
            IconCopyIDComplete.Visibility = Visibility.Collapsed;

            // Users without a role cannot edit, dealers may edit only projects owned by their own
            // company, and admins may edit any project. Any other role keeps the Visible state
            // that StopEditProject just set.
            if (authorizer.User.Role == UserRole.NONE)
            {
                ProjectEditButtonsPanel.Visibility = Visibility.Collapsed;
            } else if (authorizer.User.Role == UserRole.DEALER)
            {
                if(Target.OwnerCompanyId == authorizer.User.CompanyId)
                {
                    ProjectEditButtonsPanel.Visibility = Visibility.Visible;
                } else
                {
                    ProjectEditButtonsPanel.Visibility = Visibility.Collapsed;
                }
            } else if (authorizer.User.Role == UserRole.ADMIN)
            {
                ProjectEditButtonsPanel.Visibility = Visibility.Visible;
            }
            
            ProjectRecommendedIcon.Visibility = Target.Project.ReferenceProject.ToVisibility();
            ProjectTutorialEdit.Text = Target.Project.Tutorial;
            ProjectTutorialPanel.Visibility = (Target.Project.Tutorial != null).ToVisibility();
            ProjectDescriptionPanel.Visibility = (Target.Project.Comment != null).ToVisibility();
            ProjectTagsPanel.Visibility = (Target.Project.Tags.Count > 0).ToVisibility();
            ProjectOperationsPanel.Visibility = (Target.Project.Operations.Count > 0).ToVisibility();
            ProjectToolsPanel.Visibility = (Target.Project.Tools.Count > 0).ToVisibility();

            ClearImages(ProjectImage1, ProjectImage1ToolTip, ProjectImage2, ProjectImage2ToolTip, ProjectImage3, ProjectImage3ToolTip, ProjectImage4, ProjectImage4ToolTip, ProjectImage5, ProjectImage5ToolTip, ProjectImage6, ProjectImage6ToolTip);

            ProjectName.Text = Target.Name;
            // Tag keeps the raw machine group for ProjectMachineType_MouseUp, because the text
            // shown is localized.
            ProjectMachineType.Text = StringsLocalizer.Localize(Target.MachineGroup);
            ProjectMachineType.Tag = Target.MachineGroup;
            
            ProjectMachineName.Text = StringsLocalizer.Localize(Target.MachineName);
            ProjectID.Text = Target.Id.ToString();
            ProjectDescription.Text = Target.Comment;
            ProjectOwner.Text = StringsLocalizer.Localize(CompanyIdCache.GetCompany(Target.OwnerCompanyId, authorizer.GetAuthorizedHttpClient()));
            if (Target.Project.Visibility == CamProjectVisibility.Public)
            {
                ProjectVisibilityIcon.Kind = MahApps.Metro.IconPacks.PackIconMaterialKind.BookOpenPageVariantOutline;
                ProjectVisibility.Text = StringsLocalizer.Localize("Public");
            }
            else if (Target.Project.Visibility == CamProjectVisibility.Private)
            {
                ProjectVisibilityIcon.Kind = MahApps.Metro.IconPacks.PackIconMaterialKind.Lock;
                ProjectVisibility.Text = StringsLocalizer.Localize("Private");
            } else if (Target.Project.Visibility == CamProjectVisibility.Customers)
            {
                ProjectVisibilityIcon.Kind = MahApps.Metro.IconPacks.PackIconMaterialKind.AccountOutline;
                ProjectVisibility.Text = StringsLocalizer.Localize("My Customers");
            }
            else if (Target.Project.Visibility == CamProjectVisibility.Personal)
            {
                ProjectVisibilityIcon.Kind = MahApps.Metro.IconPacks.PackIconMaterialKind.Account;
                ProjectVisibility.Text = StringsLocalizer.Localize("Personal");
            }

            ProjectAxes.ItemsSource = Target.Axes;
            ProjectOperations.ItemsSource = Target.Operations;
            ProjectTools.ItemsSource = Target.Tools;
            ProjectTags.ItemsSource = Target.Tags;

            ProjectDate.Text = TimeStampConverter.ConvertToDateTimeString(Target.Project.Timestamp);
            
            // The size is fetched on a worker thread and written back through the UI dispatcher;
            // until then ProjectSize shows the placeholder set by ProjectTile_Clicked.
            var tmpClient = StcLibraryClientFactory.CreateClient(PublicConstants.SERVER_URL, authorizer.GetAuthorizedHttpClient());
            Task.Run(async () =>
            {
                long sizeBytes = await tmpClient.GetProjectSize(Target.Id);
                string sizeString = AdjustFileSize(sizeBytes);
                Application.Current.Dispatcher.Invoke(() => { return ProjectSize.Text = sizeString; });
            });
            

            // Each preview pair loads the 256 variant into the tile-sized image, whose border
            // takes its corner colour, and the 512 variant into the tooltip image, which has no
            // border.
            string BaseURL = PublicConstants.SERVER_URL + "/api/v1";
            LoadUrlsToImages
                (
                ($"{BaseURL}{Target.PreviewURL256Model}", ProjectImage1, ProjectImage1Border),
                ($"{BaseURL}{Target.PreviewURL512Model}", ProjectImage1ToolTip, null),
                ($"{BaseURL}{Target.PreviewURL256Model1}", ProjectImage2, ProjectImage2Border),
                ($"{BaseURL}{Target.PreviewURL512Model1}", ProjectImage2ToolTip, null),
                ($"{BaseURL}{Target.PreviewURL256Model2}", ProjectImage3, ProjectImage3Border),
                ($"{BaseURL}{Target.PreviewURL512Model2}", ProjectImage3ToolTip, null),
                ($"{BaseURL}{Target.PreviewURL256Machine}", ProjectImage4, ProjectImage4Border),
                ($"{BaseURL}{Target.PreviewURL512Machine}", ProjectImage4ToolTip, null),
                ($"{BaseURL}{Target.PreviewURL256Machine1}", ProjectImage5, ProjectImage5Border),
                ($"{BaseURL}{Target.PreviewURL512Machine1}", ProjectImage5ToolTip, null),
                ($"{BaseURL}{Target.PreviewURL256Machine2}", ProjectImage6, ProjectImage6Border),
                ($"{BaseURL}{Target.PreviewURL512Machine2}", ProjectImage6ToolTip, null)
                );
        }
        /// <summary>
        /// Turns a byte count into short text by dividing by 1024 while the value is above 1024,
        /// then rounding to one decimal. For example, 1536 gives 1.5 KB and 5242880 gives 5 MB,
        /// while exactly 1024 stays 1024 BYTES because the test is strict. The decimal mark follows
        /// the current culture.
        /// </summary>
        public string AdjustFileSize(long fileSizeInBytes)
        {
            string[] suffix = { "BYTES", "KB", "MB", "GB" };

            double size = fileSizeInBytes;
            int index = 0;

            // GB is the largest unit, so values larger than 1024 GB stay in GB.
            while (size > 1024 && index < suffix.Length - 1)
            {
                size /= 1024;
                index++;
            }

            return $"{Math.Round(size, 1)} {suffix[index]}";
        }
        /// <summary>
        /// Signs in and prepares the window for the user. FirstLoad runs it on a worker thread, so
        /// control updates go through Dispatcher.BeginInvoke. Any exception from Authorize is
        /// logged and reported as false.
        /// </summary>
        private bool Authorize()
        {
            Logger.Log("Authorize()");
            Dispatcher.BeginInvoke(delegate ()
            {
                StatusTextBlock.Text = StringsLocalizer.Localize("Authorizing") + "..";
            });
            try
            {
                authorizer.Authorize();
            }
            catch (Exception ex)
            {
                Common.Logger.Error(ex);
                return false;
            }
            Common.Logger.Log("Authorize complete" + authorizer.User.Login);
            // Stored in the static CamProjectPresenter.httpClient, which all presenters share.
            Presenters.CamProjectPresenter.httpClient = authorizer.GetAuthorizedHttpClient();

            Dispatcher.BeginInvoke(delegate ()
            {
                // Uploading is offered to dealers and admins, and only in CAM mode.
                UploadProjectButton.Visibility = (((authorizer.User.Role == UserRole.DEALER || authorizer.User.Role == UserRole.ADMIN))
                && App.Mode == StartupMode.CAM).ToVisibility();
            });

            Logger.Log("Autorized: " + authorizer.User.Login);
            Dispatcher.BeginInvoke(delegate ()
            {
                StatusTextBlock.Text = StringsLocalizer.Localize("Autorized") + ": " + authorizer.User.Login;
            });
            return true;
        }

        /// <summary>
        /// True when predefined machine types are set, which changes the order of the first load.
        /// </summary>
        private bool NeedHandlePredefinedFilters()
        {
            return PublicConstants.PREDEFINED_MACHINETYPES.Length > 0;
        }

        /// <summary>
        /// Prepares the window after sign-in. It disables the filter controls and edit buttons,
        /// authorizes on a worker thread, loads the favourites, filters and first page, sets the
        /// project type box to all projects and checks for the office server. Switching servers
        /// calls it again with reallyFirst false, so the corner change is not repeated.
        /// </summary>
        private async void FirstLoad(bool reallyFirst = false)
        {
            ProjectEditButtonsPanel.Visibility = Visibility.Collapsed;
            UploadProjectButton.Visibility = Visibility.Collapsed;

            FilterAxesDropDown.IsEnabled = false;
            FilterToolsDropDown.IsEnabled = false;
            FilterOperationsDropDown.IsEnabled = false;
            FilterTagsDropDown.IsEnabled = false;

            FilterMachineType.IsEnabled = false;
            FilterOwner.IsEnabled = false;
            OpenProjectButton.IsEnabled = false;
            bool authorized = false;

            await Task.Run(() =>
            {
                authorized = Authorize();

            });
            // Without sign-in, the user is told to use the license manager and the application is
            // asked to shut down.
            if (!authorized)
            {
                await DialogManager.ShowMessageAsync(this, StringsLocalizer.Localize("Authorization required"), StringsLocalizer.Localize("Please use License Manager to sign in for using Project Library"));
                Application.Current.Shutdown();
            }
            ReloadFavorites();

            // ReloadFilter begins with Filter.Clear(). With predefined machine types it runs first
            // and is awaited, so the first page is requested after EnsurePredefinedFilterValues
            // has added those types back. Otherwise the page comes first and the filter loads
            // afterwards without being awaited.
            if(NeedHandlePredefinedFilters())
            {
                await ReloadFilter();
                await ReloadAllProjects();
            }
            else
            {
                await ReloadAllProjects();
                ReloadFilter();
            }

            FilterProjectTypes.ItemsSource = ProjectTypes;
            FilterProjectTypes.SelectedIndex = 0; //All projects


            HandleInsideOfficeAsync();
            if(reallyFirst)
            {
                if (Environment.OSVersion.Version.Build >= 22000) //Win 11 only
                {
                    // An exception from the DWM call is logged and leaves the corners as they are.
                    try
                    {
                        makeCornenrsRounded();
                    }
                    catch (Exception exc)
                    {
                        Logger.Error(exc);
                    }
                }
            }
        }

        /// <summary>
        /// Outside CAM mode, the delete, reupload and edit buttons are hidden. Dispatcher.Invoke
        /// runs the change at once when it is called on the UI thread, as it is from the
        /// constructor.
        /// </summary>
        private void CheckMode()
        {
            Logger.Log($"Check startup mode, mode - {App.Mode}");
            if (App.Mode == StartupMode.CAM)
            {
                return;
            }

            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                DeleteProjectButton.Visibility = Visibility.Collapsed;
                ReuploadProjectButton.Visibility = Visibility.Collapsed;
                EditProjectButton.Visibility = Visibility.Collapsed;
            }));
        }

        /// <summary>
        /// Appends the next page to the tile list. Callers set nextPageLoadingInProgress to true
        /// before calling it. Before the first page has arrived, or after the last one, it returns
        /// at once and leaves the flag set.
        /// </summary>
        private async void LoadNextPage()
        {
            if(curPage == null || curPage.Last)
            {
                return;
            }

            // Taking a new source cancels whatever load held the old one, and this load keeps its
            // own copy for its checks.
            reloadProjectCancellationToken.Cancel();
            reloadProjectCancellationToken = new CancellationTokenSource();
            // Captures the source that belongs to this load; a reload that starts meanwhile
            // cancels it, and this load then adds no more tiles.
            CancellationTokenSource cachedToken = reloadProjectCancellationToken;

            bool cancelled = false;
            try
            {
                progressRing.Visibility = Visibility.Visible;
                // The page request runs inside RunLongTask and is waited for there with Result.
                await RunLongTask(delegate (CancellationToken Token)
                {
                    // Later pages follow the first page's order: by id descending, or the
                    // server's Popular order.
                    Task<Controller.StcLibraryClient.PageCamProject> RequestPage = StcLibraryClientFactory.CreateClient(PublicConstants.SERVER_URL, authorizer.GetAuthorizedHttpClient()).AllPaginatedAsync(curPage.Pageable.PageNumber + 1, PublicConstants.PageSize, Filter.ToString(), showOnlyPopular ? null : new List<string> { "id", "desc" }, cachedToken.Token);

                    if (!cachedToken.IsCancellationRequested)
                    {
                        curPage = RequestPage.Result;
                    } else
                    {
                        cancelled = true;
                    }

                    Logger.Log("Loaded: " + RequestPage.Result.TotalElements.ToString());
                    Logger.Log("Token: " + reloadProjectCancellationToken.Token.IsCancellationRequested.ToString());
                }, reloadProjectCancellationToken.Token, true);
            }
            catch (OperationCanceledException)
            {
                cancelled = true;
            }
            // Tiles are built one by one: each is made on a worker thread after a 50 ms pause, its
            // preview is loaded, and it is posted to the UI thread, which adds it only while this
            // load is still current.
            if (!cancelled)
            {
                if (curPage != null)
                {
                    foreach (CamProject cur in curPage.Content)
                    {
                        if (cachedToken.IsCancellationRequested)
                        {
                            break;
                        }
                        await Task.Run(delegate ()
                        {
                            Presenters.CamProjectPresenter presenter = new Presenters.CamProjectPresenter(cur)
                            {
                                Deletable = authorizer.User.Role == UserRole.DEALER
                            };
                            Thread.Sleep(50); //delay for UI manipulations, gifts some time
                            presenter.loadPreview();
                            Dispatcher.BeginInvoke(delegate ()
                            {
                                if (!cachedToken.IsCancellationRequested)
                                {
                                    Projects.Add(presenter);
                                }
                            });

                        }, cachedToken.Token);
                    }
                }
                Logger.Log("Projects loaded: " + Projects.Count.ToString());
            }
            progressRing.Visibility = Visibility.Hidden;
            // A reload that cancelled this load holds the flag until its own page is in.
            if (cachedToken.IsCancellationRequested)
            {
                return;
            }
            nextPageLoadingInProgress = false;
            // If the list is still scrolled to the very bottom, for example an offset of 1200 plus
            // a viewport of 800 equalling an extent of 2000, the next page is requested at once
            // and the flag stays set.
            if(ProjectTilesScroll.VerticalOffset + ProjectTilesScroll.ViewportHeight == ProjectTilesScroll.ExtentHeight)
            {
                nextPageLoadingInProgress = true;
                LoadNextPage();
            }
        }

        /// <summary>
        /// Starts the next page when the user scrolls down past three quarters of the content. For
        /// example, with an extent of 4000 and a viewport of 800, an offset of 2200 or more
        /// triggers it. Upward scrolls and scrolls while a page is loading are ignored.
        /// </summary>
        private void ProjectTilesScroll_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (nextPageLoadingInProgress)
            {
                return;
            }
            if (e.VerticalChange > 0 && (e.VerticalOffset + e.ViewportHeight) >= ((3 * e.ExtentHeight) / 4))
            {
                // The flag is set before the call so that further scroll events cannot start a
                // second load.
                nextPageLoadingInProgress = true;
                LoadNextPage();
            }
        }

        /// <summary>
        /// True while a first page or a next page is loading. Each event handler that calls
        /// LoadNextPage checks it first and then sets it, and ReloadAllProjects holds it for its
        /// whole run.
        /// </summary>
        private bool nextPageLoadingInProgress = false;
        /// <summary>
        /// Tile whose project fills the details pane; the edit, open, download, delete and reupload
        /// handlers read it.
        /// </summary>
        private ProjectTile? selectedTile;

        /// <summary>
        /// Tags offered in the project tag editor; the checked ones are the project's tags.
        /// </summary>
        private ObservableCollection<BoolString> selectedProjectTags = new ObservableCollection<BoolString>();
        /// <summary>
        /// Items of the machine type and owner combo boxes; ReloadFilter rebuilds them with an
        /// 'Any' entry first.
        /// </summary>
        private ObservableCollection<BoolString> MachineTypesCollection = new ObservableCollection<BoolString>();
        private ObservableCollection<BoolString> OwnersCollection = new ObservableCollection<BoolString>();

        /// <summary>
        /// Selects the clicked tile. Pending preview downloads of the previous selection are
        /// cancelled, any edit is dropped, the old tile is unmarked and the details are filled.
        /// SimulateTileClick also calls it, with null event arguments.
        /// </summary>
        private void ProjectTile_Clicked(object sender, EventArgs e)
        {
            downloadPreviewCancellationToken.Cancel();
            downloadPreviewCancellationToken = new CancellationTokenSource();

            StopEditProject(false);
            Presenters.CamProjectPresenter? presenter = ((ProjectTile)sender).Data as Presenters.CamProjectPresenter;

            if (selectedTile != null)
            {
                selectedTile.Selected = false;
            }
            selectedTile = (ProjectTile)sender;
            selectedTile.Selected = true;
            // Placeholder until the size query started by SelectProject returns.
            ProjectSize.Text = "... MB";
            SelectProject(presenter);
            
            OpenProjectButton.IsEnabled = true;
        }

        /// <summary>
        /// Opens the selected tile's project, as the Open button does.
        /// </summary>
        private void ProjectTile_DoubleClicked(object sender, EventArgs e)
        {
            OpenProjectButton_Click(sender, null);
        }

        /// <summary>
        /// Sends the favourite change without awaiting it, so the local state updates at once and a
        /// server error is not seen here.
        /// </summary>
        private void SaveProjectFavoriteStatusToServer(int projectID, bool favorite)
        {
            StcLibraryClient libClient = StcLibraryClientFactory.CreateClient(PublicConstants.SERVER_URL, authorizer.GetAuthorizedHttpClient());
            if(favorite)
            {
                libClient.AddFavoriteProjectAsync(projectID);
            } else
            {
                libClient.DeleteFavoriteProjectAsync(projectID);
            }
        }

        private void ProjectTile_FavoriteChecked(object sender, EventArgs e)
        {
            Presenters.CamProjectPresenter presenter = (Presenters.CamProjectPresenter)((ProjectTile)sender).Data;
            // The tile of a known favourite checks its star itself when it binds; nothing to save then.
            if (favoriteProjectIds.Contains(presenter.Id)) return;
            presenter.Favorite = true;
            SaveProjectFavoriteStatusToServer(presenter.Id, true);
            favoriteProjectIds.Add(presenter.Id);
        }

        /// <summary>
        /// Clears the flag locally and on the server; Remove does nothing if the id is not in the
        /// list.
        /// </summary>
        private void ProjectTile_FavoriteUnchecked(object sender, EventArgs e)
        {
            Presenters.CamProjectPresenter presenter = (Presenters.CamProjectPresenter)((ProjectTile)sender).Data;
            presenter.Favorite = false;
            SaveProjectFavoriteStatusToServer(presenter.Id, false);
            favoriteProjectIds.Remove(presenter.Id);
        }

        /// <summary>
        /// Copies a resource into toStream. A file URI is read from disk; anything else is fetched
        /// with the given client, reading only the headers before the body is streamed. With a
        /// progress callback, the copy goes in 4096-byte chunks and reports the bytes written and
        /// the total after each chunk; without one, the stream is copied whole.
        /// </summary>
        private static async Task DownloadFileAsync(Uri uri, Stream toStream, HttpClient client, CancellationTokenSource? cancellationToken = null, Action<long, long>? progressCallback = null)
        {
            if (uri == null)
            {
                throw new ArgumentNullException("uri");
            }

            if (toStream == null)
            {
                throw new ArgumentNullException("toStream");
            }
            if (uri.IsFile)
            {
                using var fileStream = File.OpenRead(uri.LocalPath);
                if (progressCallback == null)
                {
                    await fileStream.CopyToAsync(toStream, cancellationToken.Token);
                    return;
                }
                int bytesRead;
                long length = fileStream.Length;
                byte[] buffer = new byte[4096];
                int totalBytesWritten = 0;

                while ((bytesRead = await fileStream.ReadAsync(buffer, 0, buffer.Length, cancellationToken.Token)) > 0)
                {
                    await toStream.WriteAsync(buffer, 0, bytesRead, cancellationToken.Token);
                    totalBytesWritten += bytesRead;
                    progressCallback(Math.Max(0, totalBytesWritten), Math.Max(0, length));
                }
                return;
            }

            // After the ConfigureAwait(false) awaits, the rest of this method and the progress
            // callback may run on a thread-pool thread instead of the UI thread.
            using var responseMessage = await client.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead, cancellationToken.Token).ConfigureAwait(false);
            
            if (progressCallback != null)
            {
                // The total is -1 when the server sends no Content-Length.
                var totalBytes = responseMessage.Content.Headers.ContentLength ?? -1L;
                using var contentStream = await responseMessage.Content.ReadAsStreamAsync().ConfigureAwait(false);
                int bytesRead;
                byte[] buffer = new byte[4096];
                int totalBytesWritten = 0;

                while ((bytesRead = await contentStream.ReadAsync(buffer, 0, buffer.Length, cancellationToken.Token)) > 0)
                {
                    await toStream.WriteAsync(buffer, 0, bytesRead, cancellationToken.Token);
                    totalBytesWritten += bytesRead;
                    progressCallback(totalBytesWritten, totalBytes);
                }
                return;
            }

            await responseMessage.Content.CopyToAsync(toStream).ConfigureAwait(false);
        }

        /// <summary>
        /// Replaces each character that is not allowed in file names with an underscore: 'Part
        /// A/B:1' becomes 'Part A_B_1', and null gives an empty name.
        /// </summary>
        private static string MakeSafeFileName(string? name)
        {
            return string.Join("_", (name ?? "").Split(Path.GetInvalidFileNameChars()));
        }

        /// <summary>
        /// Downloads the project into the cache folder as &lt;name&gt;.stc behind a cancelable
        /// progress dialog, then starts the executable named by SCExeFn with that file.
        /// resetLanguage puts a dash and CMD_OPEN_PROJECT_RESET_LANG in front of the arguments.
        /// </summary>
        private async void OpenProject(Presenters.CamProjectPresenter project, bool resetLanguage)
        {
            string cmd = "";
            if (resetLanguage)
            {
                cmd = "-" + PublicConstants.CMD_OPEN_PROJECT_RESET_LANG;
            }
            string FullURL = PublicConstants.SERVER_URL + "/api/v1" + project.DownloadURL;
            // The same project name gives the same cache file name, which File.Create below
            // overwrites.
            string TempSTCPath = Path.Combine(PublicConstants.CacheFolder, MakeSafeFileName(project.Name) + ".stc");

            var controller = await this.ShowProgressAsync(StringsLocalizer.Localize("Please wait") + "...", StringsLocalizer.Localize("We are preparing") + " \b" + project.Name + " " + StringsLocalizer.Localize("project for") +  " \b" + authorizer.User.Login, isCancelable: true);
            controller.Maximum = 100;
            // The dialog's cancel state is checked on each progress report, so cancelling takes
            // effect at the next chunk.
            CancellationTokenSource token = new CancellationTokenSource();
            using (FileStream fileStream = File.Create(TempSTCPath))
            {
                try
                {
                    await DownloadFileAsync(new Uri(FullURL), fileStream, authorizer.GetAuthorizedHttpClient(), token, delegate (long curBytes, long allBytes)
                    {
                        // Progress is given as a percentage. For example, 512 of 2048 bytes gives
                        // 25. Without a Content-Length (total -1) it is not shown.
                        if (allBytes > 0)
                        {
                            controller.SetProgress((100 * curBytes) / allBytes);
                        }
                        if(controller.IsCanceled)
                        {
                            token.Cancel();
                        }
                    });
                }
                catch (OperationCanceledException) when (controller.IsCanceled)
                {
                    // Cancelled in the dialog: closed below.
                }
            }
            // A cancelled download closes the dialog without starting anything, and the partly
            // written file stays in the cache folder.
            if(controller.IsCanceled)
            {
                await controller.CloseAsync();
                return;
            }
            controller.SetTitle(StringsLocalizer.Localize("Almost done") + "...");
            // string.Format fills the localized text's placeholder with Tuner or CAM, depending on
            // the startup mode.
            controller.SetMessage(string.Format(StringsLocalizer.Localize("Sending project to CAM"), App.Mode == StartupMode.Tuner ? "Tuner": "CAM") + "...");

            await RunLongTask(delegate (CancellationToken token)
            {
                Thread.Sleep(2000); //2 seconds magic delay for sure
            }, default, false);

            Logger.Log("Saved to " + TempSTCPath);

            if (File.Exists(TempSTCPath))
            {
                // The arguments differ by mode. For example, with the file Cache\Part.stc and no
                // language reset, Tuner mode gives ' /o "Cache\Part.stc" /c' and CAM mode gives '
                // "Cache\Part.stc"', each with a leading space after the empty cmd.
                string PwSh = App.Mode == StartupMode.Tuner ? cmd + " /o \"" + TempSTCPath + "\" /c" : cmd + " \"" + TempSTCPath + "\"";
                Logger.Log("Running " + PublicConstants.SCExeFn + PwSh);
                Process process = new Process()
                {
                    StartInfo = new ProcessStartInfo()
                    {
                        FileName = PublicConstants.SCExeFn,
                        Arguments = PwSh
                    }
                };

                // The started process is not waited for; the dialog closes right after.
                process.Start();
                
            }
            await controller.CloseAsync();
        }

        /// <summary>
        /// Opens the selected tile's project; the button is enabled only after a tile has been
        /// clicked.
        /// </summary>
        private void OpenProjectButton_Click(object sender, RoutedEventArgs e)
        {
            Presenters.CamProjectPresenter? presenter = (Presenters.CamProjectPresenter)selectedTile.Data;
            OpenProject(presenter, false);
        }

        /// <summary>
        /// Sets the machine type filter from the combo box. Index 0 is 'Any', which leaves
        /// Filter.MachineTypes empty so that ReloadAllProjects falls back to the predefined types,
        /// if there are any; any other entry becomes the single checked type.
        /// </summary>
        private async void FilterMachineType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Filter.MachineTypes.Clear();
            if (FilterMachineType.SelectedIndex > 0)
            {
                BoolString added = (BoolString)e.AddedItems[0];
                added.Checked = true;
                Filter.MachineTypes.Add(added);
            }
            // Reloading the filters empties the list, and leaves nothing selected.
            BoolString SelectedItem = (BoolString)FilterMachineType.SelectedValue;
            if (SelectedItem != null)
            {
                // The label is reset to the raw value, which drops the match count that
                // FilterMachineType_DropDownOpened adds to labels.
                SelectedItem.Label = SelectedItem.Value;
            }
            await ReloadAllProjects();
        }

        /// <summary>
        /// Works like the machine type handler, but the filter takes a company id looked up from
        /// the cached name; index 0, 'Any dealer', leaves it null.
        /// </summary>
        private async void FilterOwner_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Filter.OwnerCompanyId = null;
            if (FilterOwner.SelectedIndex > 0) 
            {
                BoolString added = (BoolString)e.AddedItems[0];
                added.Checked = true;
                string name = added.Value;
                Filter.OwnerCompanyId = CompanyIdCache.GetCachedCompanyId(name);
            }
            BoolString SelectedItem = (BoolString)FilterOwner.SelectedValue;
            if (SelectedItem != null)
            {
                SelectedItem.Label = SelectedItem.Value;
            }
            await ReloadAllProjects();
        }
        /// <summary>
        /// Removes a filter value when its chip is clicked: the value is unchecked, moved back into
        /// the drop-down, and the projects are reloaded.
        /// </summary>
        private async void TagClicked(BoolString Tag, DropDownButton Button, ItemsControl ItemsControl, ObservableCollection<BoolString> Values)
        {
            Tag.Checked = false;
            Button.ItemsSource = Values.GetUnCheckedItems();
            ItemsControl.ItemsSource = Values.GetCheckedItems();
            await ReloadAllProjects();
        }

        /// <summary>
        /// Each chip handler passes its own drop-down, chip list and filter collection to
        /// TagClicked.
        /// </summary>
        private void FilterTags_TagClicked(object sender, EventArgs e)
        {
            BoolString boolString = (BoolString)((TagControl)sender).Data;
            TagClicked(boolString, FilterTagsDropDown, FilterTagsItems, Filter.Tags);
        }

        private void FilterOperations_TagClicked(object sender, EventArgs e)
        {
            BoolString boolString = (BoolString)((TagControl)sender).Data;
            TagClicked(boolString, FilterOperationsDropDown, FilterOperationsItems, Filter.OperationTypes);
        }

        private void FilterTools_TagClicked(object sender, EventArgs e)
        {
            BoolString boolString = (BoolString)((TagControl)sender).Data;
            TagClicked(boolString, FilterToolsDropDown, FilterToolsItems, Filter.ToolTypes);
        }

        private void FilterAxes_TagClicked(object sender, EventArgs e)
        {
            BoolString boolString = (BoolString)((TagControl)sender).Data;
            TagClicked(boolString, FilterAxesDropDown, FilterAxesItems, Filter.MachineAxes);
        }

        /// <summary>
        /// Clicking the machine type in the details selects the combo box entry that matches,
        /// ignoring case, the raw group kept in Tag.
        /// </summary>
        private void ProjectMachineType_MouseUp(object sender, MouseButtonEventArgs e)
        {
            foreach(BoolString boolString in FilterMachineType.Items)
            {
                if(boolString.Value.ToLower().Equals(((string)ProjectMachineType.Tag).ToLower()))
                {
                    FilterMachineType.SelectedItem = boolString;
                    break;
                }
            }
        }

        /// <summary>
        /// Copies the machine name into the filter box; setting Text raises its TextChanged event.
        /// </summary>
        private void ProjectMachineName_MouseUp(object sender, MouseButtonEventArgs e)
        {
            FilterMachineName.Text = ProjectMachineName.Text;
        }

        /// <summary>
        /// Filters by machine name on every text change, without the delay the search box uses.
        /// </summary>
        private async void FilterMachineName_TextChanged(object sender, TextChangedEventArgs e)
        {
            Filter.MachineName = FilterMachineName.Text;
            await ReloadAllProjects();
        }

        /// <summary>
        /// Adds the value of a tag clicked in the details pane to the filter. The tag's text is
        /// compared, ignoring case, with the localized form of each unchecked filter value; the
        /// first match is checked, moved to the chip list, and the projects are reloaded. A value
        /// that is already checked, or unknown to the filter, changes nothing.
        /// </summary>
        private async void Project_TagClicked(TagControl Tag, DropDownButton Button, ItemsControl ItemsControl, ObservableCollection<BoolString> Values)
        {
            string val = Tag.Text;
            ObservableCollection<BoolString> toCheck = Values.GetUnCheckedItems();
            foreach (BoolString cur in toCheck)
            {
                if (StringsLocalizer.Localize(cur.Value).ToLower().Equals(val.ToLower()))
                {
                    cur.Checked = true;
                    Button.ItemsSource = Values.GetUnCheckedItems();
                    ItemsControl.ItemsSource = Values.GetCheckedItems();
                    await ReloadAllProjects();
                    break;
                }
            }
        }

        /// <summary>
        /// Each details tag handler passes the matching filter collection and controls to
        /// Project_TagClicked.
        /// </summary>
        private void ProjectOperations_TagClicked(object sender, EventArgs e)
        {
            TagControl tag = (TagControl)sender;
            Project_TagClicked(tag, FilterOperationsDropDown, FilterOperationsItems, Filter.OperationTypes);
        }

        private void ProjectTools_TagClicked(object sender, EventArgs e)
        {
            TagControl tag = (TagControl)sender;
            Project_TagClicked(tag, FilterToolsDropDown, FilterToolsItems, Filter.ToolTypes);
        }

        private void ProjectTags_TagClicked(object sender, EventArgs e)
        {
            TagControl tag = (TagControl)sender;
            Project_TagClicked(tag, FilterTagsDropDown, FilterTagsItems, Filter.Tags);
        }

        private void ProjectAxes_TagClicked(object sender, EventArgs e)
        {
            TagControl tag = (TagControl)sender;
            Project_TagClicked(tag, FilterAxesDropDown, FilterAxesItems, Filter.MachineAxes);
        }

        /// <summary>
        /// Polls the file stream's position every 100 ms and reports it to the presenter as a
        /// percentage, but only when the value changes. For example, position 3000000 of 12000000
        /// bytes gives 25. keepTracking is passed by ref, so the loop sees the caller's variable
        /// turn false.
        /// </summary>
        private void UploadProgressTracker(Presenters.CamProjectPresenter presenter, FileStream streamToTrack, ref bool keepTracking)
        {
            int lastProgress = -1;
            while (keepTracking)
            {
                try
                {
                    int current = (int)Math.Round(100 * ((double)streamToTrack.Position / streamToTrack.Length));
                    if (current != lastProgress)
                    {
                        presenter.LoadingProgress = current;
                    }
                    lastProgress = current;
                } finally
                {
                    Thread.Sleep(100);
                }
            }
        }

        /// <summary>
        /// Builds a placeholder tile for a file being uploaded. Id 0 marks it as new, which makes
        /// UploadProjectFile add a project rather than replace one. Its lists are empty rather than
        /// null.
        /// </summary>
        private Presenters.CamProjectPresenter InitLoadingProjectPresenter(string FileName)
        {
            Presenters.CamProjectPresenter presenter = new Presenters.CamProjectPresenter(new CamProject()
            {
                Id = 0,
                Name = StringsLocalizer.Localize("loading") + " " + Path.GetFileNameWithoutExtension(FileName),
                Operations = new List<Operation>(),
                Tags = new List<Tag>(),
                Tools = new List<Tool>()
                 
            });
            presenter.IsLoadingInProgress = true;
            return presenter;
        }

        /// <summary>
        /// Uploads a file inside RunLongTask and returns the project the server sends back. A
        /// presenter with Id 0 is added as a new project named after the file; any other presenter
        /// is reuploaded over its existing id.
        /// </summary>
        private async Task<CamProject> UploadProjectFile(Presenters.CamProjectPresenter presenter, string fileName)
        {
            CamProject res = null;
            await RunLongTask(delegate (CancellationToken Token)
            {
                using (var Client = authorizer.GetAuthorizedHttpClient(true, 216000))
                {
                    using FileStream fileToUpload = File.OpenRead(fileName);
                    FileParameter fileParameter = new FileParameter(fileToUpload, fileName);
                    bool keepTracking = true;
                    // The tracker loop runs on its own task and stops once keepTracking is set to
                    // false below, whether the upload succeeded or failed.
                    new Task(() =>
                    {
                        UploadProgressTracker(presenter, fileToUpload, ref keepTracking);
                    }).Start();
                    try
                    {
                        if (presenter.Project.Id == 0)
                        {
                            res = StcLibraryClientFactory
                                .CreateClient(PublicConstants.SERVER_URL, Client)
                                .AddAsync(fileParameter, Path.GetFileNameWithoutExtension(fileName)).Result;
                        }
                        else
                        {
                            res = StcLibraryClientFactory
                                .CreateClient(PublicConstants.SERVER_URL, Client)
                                .ReuploadFileAsync(presenter.Id, fileParameter).Result;
                        }
                    }
                    finally
                    {
                        keepTracking = false;
                    }
                }
            }, default, true);

            return res;
        }

        /// <summary>
        /// Puts a presenter for the uploaded project in the placeholder's position, so the tile
        /// stays where it was. If the placeholder is no longer in the list, for example because a
        /// reload cleared it, nothing is inserted, but the new presenter is still returned.
        /// </summary>
        private Presenters.CamProjectPresenter ReplaceLoadingStubPresenterToReal(Presenters.CamProjectPresenter Stub, CamProject RealProject)
        {
            
            Presenters.CamProjectPresenter res = new Presenters.CamProjectPresenter(RealProject)
            {
                IsLoadingInProgress = false
            };
            res.loadPreview();
            var index = Projects.IndexOf(Stub);
            if (index >= 0)
            {
                Projects.Remove(Stub);
                Projects.Insert(index, res);
            }
            return res;
        }

        /// <summary>
        /// Uploads each chosen file in turn: a placeholder tile goes to the top, the file is
        /// uploaded, the filters are reloaded and the placeholder is replaced. A failure is logged
        /// and the next file is still tried.
        /// </summary>
        private async void UploadProjectButton_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog
            {
                Filter = PublicConstants.OPEN_PROJECT_FILE_DIALOG_FILTER,
                Multiselect = true
            };
            if (openFileDialog.ShowDialog() == true)
            {
                foreach (string fileName in openFileDialog.FileNames)
                {
                    try
                    {
                        Presenters.CamProjectPresenter presenter = InitLoadingProjectPresenter(fileName);
                        Projects.Insert(0, presenter);
                        CamProject uploadedProject = await UploadProjectFile(presenter, fileName);
                        // ReloadFilter is started without waiting, so the tile is replaced right
                        // away.
                        Dispatcher.Invoke(delegate {
                            ReloadFilter();
                            ReplaceLoadingStubPresenterToReal(presenter, uploadedProject);
                        });

                    } catch(Exception exc)
                    {
                        Logger.Error(exc);
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the file of the selected project. The dialog allows only one file, so the loop
        /// runs at most once. After a successful upload, the tile is replaced and selected again so
        /// the details show the new data.
        /// </summary>
        private async void ReuploadProjectButton_Click(object sender, RoutedEventArgs e)
        {
            Presenters.CamProjectPresenter projectPresenter = (Presenters.CamProjectPresenter)selectedTile.Data;
            OpenFileDialog openFileDialog = new OpenFileDialog
            {
                Filter = PublicConstants.OPEN_PROJECT_FILE_DIALOG_FILTER,
                Multiselect = false
            };
            if (openFileDialog.ShowDialog() == true)
            {
                foreach (string fileName in openFileDialog.FileNames)
                {
                    try
                    {
                        projectPresenter.IsLoadingInProgress = true;
                        CamProject uploadedProject = await UploadProjectFile(projectPresenter, fileName);
                        projectPresenter.IsLoadingInProgress = false;

                        if (uploadedProject != null)
                        {
                            Dispatcher.Invoke(delegate {
                                ReloadFilter();
                                Presenters.CamProjectPresenter newPresenter = ReplaceLoadingStubPresenterToReal(projectPresenter, uploadedProject);
                                if (selectedTile != null)
                                {
                                    selectedTile.Selected = false;
                                }
                                SimulateTileClick(newPresenter);
                            });
                        }
                    }
                    catch (Exception exc)
                    {
                        Logger.Error(exc);
                    }
                }
            }
        }

        /// <summary>
        /// Deletes the selected project after confirmation. The filters and the list are reloaded
        /// whether or not the server reported success.
        /// </summary>
        private async void DeleteProjectButton_Click(object sender, RoutedEventArgs e)
        {
            Presenters.CamProjectPresenter project = (Presenters.CamProjectPresenter)selectedTile.Data;
            var dlgResult = await App.ShowMetroMessageBox(StringsLocalizer.Localize("Delete project"), StringsLocalizer.Localize("Delete") + " " + project.Name + " " + StringsLocalizer.Localize("forever") + "?", MessageDialogStyle.AffirmativeAndNegative, "", "", "");
            if(dlgResult == MessageDialogResult.Affirmative)
            {
                bool deleted = false;
                await RunLongTask(delegate (CancellationToken Token)
                {
                    StcLibraryClient Client = StcLibraryClientFactory.CreateClient(PublicConstants.SERVER_URL, authorizer.GetAuthorizedHttpClient());
                    deleted = Client.DeleteAsync(project.Id).Result;
                }, default, true);
                if(!deleted)
                {
                    MessageBox.Show(StringsLocalizer.Localize("Failed to delete") + " " + project.Id.ToString() + " " + project.Name);
                }
                ReloadFilter();
                await ReloadAllProjects();
            }
        }

        /// <summary>
        /// Text that parses as an int, such as '1234' or ' 42 ', is treated as a project id: the
        /// name filter is cleared and ReloadAllProjects is told to keep the id. Any other text,
        /// such as '12a' or an empty box, becomes the name filter.
        /// </summary>
        private async void DoSearch(string SearchText)
        {

            Logger.Log("Search " + SearchText);
            int projectId = 0;
            if (int.TryParse(SearchText, out projectId))
            {
                Filter.Name = null;
                Filter.ProjectIds.Clear();
                Filter.ProjectIds.Add(projectId);
                await ReloadAllProjects(true);
            } else
            {
                Filter.Name = SearchText;
                await ReloadAllProjects();
            }

        }

        /// <summary>
        /// Waits one second after the last change before searching. Each change cancels the
        /// previous source, and the delayed task checks its own source on the UI thread, so typing
        /// 'abc' quickly runs one search, for 'abc'.
        /// </summary>
        private async void SearchTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if(blockSearchTextChangedEvent)
            {
                blockSearchTextChangedEvent = false;
                return;
            }
            startSearchCancellationToken.Cancel();
            startSearchCancellationToken = new CancellationTokenSource();
            try
            {
                await Task.Run(() =>
                {
                    CancellationTokenSource cachedToken = startSearchCancellationToken;
                    Thread.Sleep(1000); //delay
                    base.Dispatcher.Invoke(delegate
                    {
                        Logger.Log("search");
                        if (!cachedToken.IsCancellationRequested)
                        {
                            DoSearch(SearchTextBox.Text);
                        }
                    });
                }, startSearchCancellationToken.Token);
            }
            catch (OperationCanceledException)
            {
                Logger.Log("cancelled");
            }
        }

        /// <summary>
        /// Enter searches at once and cancels the delayed search.
        /// </summary>
        private void SearchTextBox_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if(e.Key == Key.Return)
            {
                startSearchCancellationToken.Cancel();
                DoSearch(SearchTextBox.Text);
            }
        }

        private void EditProjectButton_Click(object sender, RoutedEventArgs e)
        {
            StartEditProject();
        }

        /// <summary>
        /// Saves the edit. The new values go into the presenter, the tile and the project model; an
        /// empty tutorial or description becomes null, and the tags are rebuilt from the checked
        /// entries. The pane leaves edit mode before the server call, and afterwards the filters
        /// are reloaded so that any new tag appears.
        /// </summary>
        private async void SaveProjectEditButton_Click(object sender, RoutedEventArgs e)
        {
            Presenters.CamProjectPresenter presenter = (Presenters.CamProjectPresenter)selectedTile.Data;
            string newProjectName = ProjectNameEdit.Text;
            presenter.Name = newProjectName;
            selectedTile.ProjectName = newProjectName;
            string newMachineName = ProjectMachineNameEdit.Text;
            presenter.MachineName = newMachineName;
            selectedTile.MachineName = newMachineName;
            using HttpClient client = authorizer.GetAuthorizedHttpClient();
            StcLibraryClient libClient = StcLibraryClientFactory.CreateClient(PublicConstants.SERVER_URL, client);
            CamProject project = presenter.Project;
            project.Name = newProjectName;
            if (project.Machine != null)
            {
                project.Machine.Name = newMachineName;
            }
            project.Visibility = (CamProjectVisibility)ProjectVisibilityEdit.SelectedIndex;

            if (ProjectTutorialEdit.Text.Length > 0)
            {
                project.Tutorial = ProjectTutorialEdit.Text;
            } else
            {
                project.Tutorial = null;
            }
            if (ProjectDescriptionEdit.Text.Length > 0)
            {
                project.Comment = ProjectDescriptionEdit.Text;
            } else
            {
                project.Comment = null;
            }
            project.ReferenceProject = (bool)ProjectRecomended.IsChecked;
            project.Tags.Clear();
            {
                foreach (BoolString boolString in selectedProjectTags.GetCheckedItems())
                {
                    Tag tag = new Tag();
                    tag.Label = boolString.Value;
                    project.Tags.Add(tag);
                }
            }
            presenter.Tags.Clear();
            {
                foreach (BoolString boolString in selectedProjectTags.GetCheckedItems())
                {
                    presenter.Tags.Add(boolString.Value);
                }
            }
            StopEditProject(true);
            await libClient.EditAsync(presenter.Id, project);
            ReloadFilter();
        }

        private void CancelProjectEditButton_Click(object sender, RoutedEventArgs e)
        {
            StopEditProject(false);
        }

        /// <summary>
        /// Shows the checked tags as chips and offers the rest in the combo box.
        /// </summary>
        private void UpdateProjectTagsEditSources(ObservableCollection<BoolString> Collection)
        {
            ProjectTagsEditItems.ItemsSource = Collection.GetCheckedItems();
            ProjectTagsEditCombo.ItemsSource = Collection.GetUnCheckedItems();
        }

        /// <summary>
        /// Each editor tag's action refreshes both lists, so checking a tag in the combo box or
        /// unchecking a chip moves it at once.
        /// </summary>
        private BoolString MakeProjectTagsEditBoolString(string text, ObservableCollection<BoolString> tagsCollection)
        {
            return new BoolString(text, new Action<BoolString>((val) =>
            {
                UpdateProjectTagsEditSources(tagsCollection);
            }));
        }

        private void ProjectTagsEditTag_TagClicked(object sender, EventArgs e)
        {
            TagControl tag = (TagControl)sender;
            BoolString boolString = (BoolString)tag.Data;
            boolString.Checked = false;
            UpdateProjectTagsEditSources(selectedProjectTags);
        }

        /// <summary>
        /// On Enter, the typed text checks an existing tag that matches it ignoring case, or is
        /// otherwise added as a new checked tag. For example, typing 'drilling' checks an existing
        /// 'Drilling'.
        /// </summary>
        private void ProjectTagsEditCombo_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                string SearchText = ProjectTagsEditCombo.Text;
                bool added = false;
                foreach (BoolString boolString in selectedProjectTags)
                {
                    if (boolString.ToString().ToLower().Equals(SearchText.ToLower()))
                    {
                        added = true;
                        boolString.Checked = true;
                    }
                }
                if (!added)
                {
                    BoolString newBoolString = MakeProjectTagsEditBoolString(SearchText, selectedProjectTags);
                    newBoolString.Checked = true;
                    selectedProjectTags.Add(newBoolString);
                }
                UpdateProjectTagsEditSources(selectedProjectTags);
                ProjectTagsEditCombo.Text = ""; //make search empty again
            }
        }

        /// <summary>
        /// Sets the filter flags by index, in ProjectTypes order. Each tab clears the id filter,
        /// and ReloadAllProjects adds the ids for the Favorites tab later. An index outside 0 to 4,
        /// such as -1 with nothing selected, keeps the current flags but still reloads.
        /// </summary>
        private async void FilterProjectTypes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int index = FilterProjectTypes.SelectedIndex;
            if(index == 0)
            {
                Filter.ReferenceProjectsOnly = false;
                Filter.PersonalProjectsOnly = false;
                Filter.ProjectIds.Clear();
                showOnlyFavorites = false;
                showOnlyPopular = false;
            } 
            else if (index == 1)
            {
                Filter.ReferenceProjectsOnly = false;
                Filter.PersonalProjectsOnly = false;
                Filter.ProjectIds.Clear();
                showOnlyFavorites = true;
                showOnlyPopular = false;
            } 
            else if (index == 2)
            {
                Filter.ReferenceProjectsOnly = true;
                Filter.PersonalProjectsOnly = false;
                Filter.ProjectIds.Clear();
                showOnlyFavorites = false;
                showOnlyPopular = false;
            } 
            else if (index == 3)
            {
                Filter.ReferenceProjectsOnly = false;
                Filter.PersonalProjectsOnly = true;
                Filter.ProjectIds.Clear();
                showOnlyFavorites = false;
                showOnlyPopular = false;
            } 
            else if (index == 4)
            {
                Filter.ReferenceProjectsOnly = false;
                Filter.PersonalProjectsOnly = false;
                Filter.ProjectIds.Clear();
                showOnlyFavorites = false;
                showOnlyPopular = true;
            }
            
            await ReloadAllProjects();
        }

        /// <summary>
        /// Clicking the owner name selects the matching owner entry. The name shown is localized,
        /// so an entry matches when its raw value equals that text, ignoring case.
        /// </summary>
        private void ProjectOwner_MouseUp(object sender, MouseButtonEventArgs e)
        {
            foreach (BoolString boolString in FilterOwner.Items)
            {
                if (boolString.Value.ToLower().Equals(ProjectOwner.Text.ToLower()))
                {
                    FilterOwner.SelectedItem = boolString;
                    break;
                }
            }
        }

        /// <summary>
        /// When the machine type list opens, each entry except 'Any' is labelled with the number of
        /// projects the current filter would give with only that type, for example 'Milling (12)'.
        /// Entries with no projects are disabled and dimmed to 40% opacity. The counts arrive one
        /// by one through the dispatcher.
        /// </summary>
        private void FilterMachineType_DropDownOpened(object sender, EventArgs e)
        {
            foreach (BoolString bs in FilterMachineType.Items)
            {
                bs.Label = StringsLocalizer.Localize(bs.Value);
                bs.Enabled = true;
            }
            var border = FilterMachineType.Template.FindName("PopupBorder", FilterMachineType) as Border;

            if (border != null)
            {
                var scrollViewer = border.Child as ScrollViewer;

                // Delay to allow UI to update
                Task.Delay(100).ContinueWith(_ =>
                {
                    Dispatcher.Invoke(() =>
                    {
                        scrollViewer?.ScrollToTop();
                    });
                });
            }
            var libClient = StcLibraryClientFactory.CreateClient(PublicConstants.SERVER_URL, authorizer.GetAuthorizedHttpClient());

            foreach (Object value in FilterMachineType.Items)
            {
                BoolString curBs = (BoolString)value;
                if (!curBs.Value.ToLower().Equals("any".ToLower()))
                {          
                    // The clone's machine types are replaced by this entry alone; Checked is set
                    // on the shared entry itself.
                    var newAttrs = Filter.Clone();
                    newAttrs.MachineTypes.Clear();
                    curBs.Checked = true;
                    newAttrs.MachineTypes.Add(curBs);
                    libClient.AllPaginatedCountAsync(newAttrs.ToString()).ContinueWith(delegate (Task<long> t)
                    {
                        Dispatcher.Invoke(delegate
                        {
                            
                            if(t.Result > 0)
                            {
                                curBs.Label = StringsLocalizer.Localize(curBs.Value) + " (" + t.Result.ToString() + ")";
                            } else
                            {
                                curBs.Label = StringsLocalizer.Localize(curBs.Value);
                            }
                            curBs.Enabled = t.Result > 0;

                            ComboBoxItem? container = FilterMachineType.ItemContainerGenerator.ContainerFromItem(curBs) as ComboBoxItem;
                            if (container != null)
                            {
                                if (curBs.Enabled)
                                {
                                    container.Opacity = 1;
                                }
                                else
                                {
                                    container.Opacity = 0.4;
                                }
                            }

                        });
                    });
                }
            }
        }

      

        /// <summary>
        /// Shows the office server check box only when the check reports that the program is inside
        /// the office network.
        /// </summary>
        private async void HandleInsideOfficeAsync()
        {
            if(await PublicConstants.CheckIsInsideDornezoOfficeAsync())
            {
                JiraCheckBox.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Switches to the office server and retries sign-in behind a progress dialog. Each attempt
        /// flushes the DNS cache twice with 2 second waits, signs in again, and restarts FirstLoad
        /// without waiting for it. An attempt succeeds when the user has a non-empty bearer token,
        /// and an exception marks it as failed.
        /// </summary>
        private async void JiraCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            PublicConstants.CurrentServer = PublicConstants.Server.Office;
            var controller = await this.ShowProgressAsync("Please wait...", "Flushing DNS cache and doing some magic", isCancelable: true);
            controller.SetIndeterminate();
            bool success = false;
            
            int maxAttempts = 10;
            int curAttempt = 1;
            while (!success)
            {
                try
                {
                    CommandLineUtils.RunCMD("ipconfig /flushdns", true);
                    await RunLongTask(delegate
                    {
                        Thread.Sleep(2000);
                    }, default, false);
                    CommandLineUtils.RunCMD("ipconfig /flushdns", false);
                    await RunLongTask(delegate
                    {
                        Thread.Sleep(2000);
                    }, default, false);
                    controller.SetTitle("Please wait. Magic step " + curAttempt.ToString() + " of " + maxAttempts.ToString() + " completed");
                    Authorize();
                    FirstLoad();
                    success = authorizer.User.BearerToken.Length > 0;
                } catch
                {
                    success = false;
                }

                // Once the attempts run out, the loop is left without success, so the fallback to
                // the public server below runs.
                if (curAttempt > maxAttempts)
                {
                    break;
                }
                curAttempt += 1;
            }

            if (!success)
            {
                PublicConstants.CurrentServer = PublicConstants.Server.Public;
                JiraCheckBox.IsChecked = false;
            }
            await controller.CloseAsync();

        }

        /// <summary>
        /// Goes back to the public server, signs in again and reloads the window.
        /// </summary>
        private void JiraCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            PublicConstants.CurrentServer = PublicConstants.Server.Public;
            Authorize();
            FirstLoad();
        }

        /// <summary>
        /// Set when the pointer leaves the id or the copy link. The delayed hide acts only if the
        /// flag is still set, so moving onto the link in time keeps it visible.
        /// </summary>
        bool clipBoardIdWantHide = false;

        private void ShowProjectIdClipboard()
        {
            clipBoardIdWantHide = false;
            CopyIDLink.Visibility = Visibility.Visible;
        }

        private void HideProjectIdClipboard()
        {
            if (clipBoardIdWantHide)
            {
                CopyIDLink.Visibility = Visibility.Collapsed;
            }
        }

        private void ProjectID_MouseEnter(object sender, MouseEventArgs e)
        {
            ShowProjectIdClipboard();
        }

        /// <summary>
        /// Hides the copy link 2 seconds after the pointer leaves the id, unless the pointer has
        /// entered the id or the link in the meantime.
        /// </summary>
        private void ProjectID_MouseLeave(object sender, MouseEventArgs e)
        {
            clipBoardIdWantHide = true;
            Task.Run(delegate ()
            {
                Thread.Sleep(2000);
                base.Dispatcher.BeginInvoke(delegate () {
                    HideProjectIdClipboard();
                });
            });
        }

        /// <summary>
        /// Copies the project id and shows the done icon; SelectProject resets the icons for the
        /// next project.
        /// </summary>
        private void CopyIDLink_MouseUp(object sender, MouseButtonEventArgs e)
        {
            IconCopyID.Visibility = Visibility.Collapsed;
            IconCopyIDComplete.Visibility = Visibility.Visible;
            Clipboard.SetText(ProjectID.Text);
        }

        /// <summary>
        /// Leaving the link hides it after a shorter 500 ms.
        /// </summary>
        private void CopyIDLink_MouseLeave(object sender, MouseEventArgs e)
        {
            clipBoardIdWantHide = true;
            clipBoardIdWantHide = true;
            Task.Run(delegate ()
            {
                Thread.Sleep(500);
                base.Dispatcher.BeginInvoke(delegate () {
                    HideProjectIdClipboard();
                });
            });
        }

        private void CopyIDLink_MouseEnter(object sender, MouseEventArgs e)
        {
            clipBoardIdWantHide = false;
        }

        private void DropDown_MouseEnter(object sender, MouseEventArgs e)
        {

        }

        private void DropDown_MouseLeave(object sender, MouseEventArgs e)
        {

        }

        private bool pinned = false;

        /// <summary>
        /// Toggles a compact always-on-top mode. Pinning saves the star widths of the filter and
        /// details columns and collapses both, lowers MinWidth to 620, hides the upload button,
        /// turns off maximize and restores the normal window state; unpinning puts back what was
        /// saved. For example, a filter column of 1.5* is saved as 1.5 and restored as 1.5*.
        /// </summary>
        private void PinButton_Click(object sender, RoutedEventArgs e)
        {
            if(pinned)
            {
                Topmost = false;
                pinned = false;
                PinWindowIcon.Kind = MahApps.Metro.IconPacks.PackIconMaterialKind.PinOff;
                PinWindowIcon.Foreground = new SolidColorBrush(System.Windows.Media.Colors.White);
                MainGrid.ColumnDefinitions[0].Width = new GridLength(mainGridFiltersColumnWidth, GridUnitType.Star);
                ProjectsViewGrid.ColumnDefinitions[1].Width = new GridLength(projectDetailsColumnWidth, GridUnitType.Star);
                MinWidth = savedMinWidth; 
                UploadProjectButton.Visibility = savedUploadProjectVisibility;
                ShowMaxRestoreButton = true;
            } else
            {
                Topmost = true;
                pinned = true;
                PinWindowIcon.Kind = MahApps.Metro.IconPacks.PackIconMaterialKind.Pin;
                PinWindowIcon.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(250, 219, 20));

                mainGridFiltersColumnWidth = MainGrid.ColumnDefinitions[0].Width.Value;
                MainGrid.ColumnDefinitions[0].Width = new GridLength(0, GridUnitType.Star);

                projectDetailsColumnWidth = ProjectsViewGrid.ColumnDefinitions[1].Width.Value;
                ProjectsViewGrid.ColumnDefinitions[1].Width = new GridLength(0, GridUnitType.Star);

                savedMinWidth = MinWidth;
                MinWidth = 620;

                savedUploadProjectVisibility = UploadProjectButton.Visibility;
                UploadProjectButton.Visibility = Visibility.Collapsed;

                ShowMaxRestoreButton = false;
                WindowState = WindowState.Normal;

                // The narrower layout may leave the view unfilled, so another page is asked for,
                // unless one is still loading.
                if (!nextPageLoadingInProgress)
                {
                    nextPageLoadingInProgress = true;
                    LoadNextPage();
                }
            }
        }
        double savedMinWidth = 0;
        Visibility savedUploadProjectVisibility = Visibility.Visible;
        double mainGridFiltersColumnWidth = 0;
        double projectDetailsColumnWidth = 0;
        private void MetroWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Without a vertical scrollbar, scrolling can never trigger paging, so the next page
            // is loaded directly, unless a page is still loading.
            if (!nextPageLoadingInProgress && !ProjectTilesScroll.ComputedVerticalScrollBarVisibility.ToBoolean())
            {
                nextPageLoadingInProgress = true;
                LoadNextPage();
                return;
            }
        }

        /// <summary>
        /// Opens the selected project's tutorial through the shell, which uses the default browser.
        /// Only absolute http or https addresses are opened; anything else, such as a bare host
        /// name without a scheme, is logged and ignored.
        /// </summary>
        private void ProjectTutorial_MouseUp(object sender, MouseButtonEventArgs e)
        {
            Presenters.CamProjectPresenter cProjectPrsnt = (Presenters.CamProjectPresenter)selectedTile.Data;
            string url = cProjectPrsnt.Project.Tutorial;
            if (cProjectPrsnt != null && cProjectPrsnt.Project != null)
            {
                url = cProjectPrsnt.Project.Tutorial;
            }
            if (!Uri.TryCreate(url, UriKind.Absolute, out Uri? tutorialUri)
                || (tutorialUri.Scheme != Uri.UriSchemeHttp && tutorialUri.Scheme != Uri.UriSchemeHttps))
            {
                Logger.Log("Tutorial link is not a web address: " + url);
                return;
            }
            ProcessStartInfo psi = new ProcessStartInfo(tutorialUri.AbsoluteUri) { UseShellExecute = true };
            System.Diagnostics.Process.Start(psi);
        }

        /// <summary>
        /// Works like the machine type list, but each count keeps the current filter and swaps in
        /// that owner's company id.
        /// </summary>
        private void FilterOwner_DropDownOpened(object sender, EventArgs e)
        {
            foreach (BoolString bs in FilterOwner.Items)
            {
                bs.Label = StringsLocalizer.Localize(bs.Value);
                bs.Enabled = true;
            }
            var libClient = StcLibraryClientFactory.CreateClient(PublicConstants.SERVER_URL, authorizer.GetAuthorizedHttpClient());

            foreach (Object value in FilterOwner.Items)
            {
                BoolString curBs = (BoolString)value;
                if (!curBs.Value.ToLower().Equals("any dealer".ToLower()))
                {
                    var newAttrs = Filter.Clone();
                    curBs.Checked = true;
                    newAttrs.OwnerCompanyId = CompanyIdCache.GetCachedCompanyId(curBs.Value);
                    libClient.AllPaginatedCountAsync(newAttrs.ToString()).ContinueWith(delegate (Task<long> t)
                    {
                        Dispatcher.Invoke(delegate
                        {
                            if (t.Result > 0)
                            {
                                curBs.Label = StringsLocalizer.Localize(curBs.Value) + " (" + t.Result.ToString() + ")";

                                curBs.Label = StringsLocalizer.Localize(curBs.Value) + " (" + t.Result.ToString() + ")";
                            } else
                            {
                                curBs.Label = StringsLocalizer.Localize(curBs.Value);
                            }
                            curBs.Enabled = t.Result > 0;

                            ComboBoxItem? container = FilterOwner.ItemContainerGenerator.ContainerFromItem(curBs) as ComboBoxItem;
                            if (container != null)
                            {
                                if (curBs.Enabled)
                                {
                                    container.Opacity = 1;
                                }
                                else
                                {
                                    container.Opacity = 0.4;
                                }
                            }

                        });
                    });
                }
            }
        }

        /// <summary>
        /// Labels each unchecked operation type with the number of projects the current filter
        /// would match with that type added. For example, with 'Drill' already checked, 'Mill' gets
        /// the count for Drill and Mill together; a value with no match is disabled.
        /// </summary>
        private void FilterOperationsDropDown_Click(object sender, RoutedEventArgs e)
        {
            foreach (BoolString bs in Filter.OperationTypes)
            {
                bs.Label = StringsLocalizer.Localize(bs.Value);
                bs.Enabled = true;
            }
            var libClient = StcLibraryClientFactory.CreateClient(PublicConstants.SERVER_URL, authorizer.GetAuthorizedHttpClient());

            foreach (BoolString bs in Filter.OperationTypes.GetUnCheckedItems())
            {
                BoolString? curBs = bs;

                var newAttrs = Filter.Clone();

                BoolString? foundBs = null;
                foreach (BoolString item in newAttrs.OperationTypes.GetUnCheckedItems())
                {
                    if(item.Value.Equals(curBs.Value))
                    {
                        foundBs = item;
                        break;
                    }
                }
                // The clone's copy has OnCheck and Check cleared before it is checked, so checking
                // it runs no handler attached to it.
                if (foundBs != null)
                {
                    foundBs.OnCheck = null;
                    foundBs.Check = null;
                    foundBs.Checked = true;
                    libClient.AllPaginatedCountAsync(newAttrs.ToString()).ContinueWith(delegate (Task<long> t)
                    {
                        Dispatcher.Invoke(delegate
                        {
                            if (t.Result > 0)
                            {
                                curBs.Label = StringsLocalizer.Localize(curBs.Value) + " (" + t.Result.ToString() + ")";
                            } else
                            {
                                curBs.Label = StringsLocalizer.Localize(curBs.Value);
                            }

                            curBs.Enabled = t.Result > 0;
                        });
                    });
                }
            }
        }

        /// <summary>
        /// Counts tool types the same way as the operations drop-down.
        /// </summary>
        private void FilterToolsDropDown_Click(object sender, RoutedEventArgs e)
        {
            foreach (BoolString bs in Filter.ToolTypes)
            {
                bs.Label = StringsLocalizer.Localize(bs.Value);
                bs.Enabled = true;
            }
            var libClient = StcLibraryClientFactory.CreateClient(PublicConstants.SERVER_URL, authorizer.GetAuthorizedHttpClient());

            foreach (BoolString bs in Filter.ToolTypes.GetUnCheckedItems())
            {
                BoolString? curBs = bs;

                var newAttrs = Filter.Clone();

                BoolString? foundBs = null;
                foreach (BoolString item in newAttrs.ToolTypes.GetUnCheckedItems())
                {
                    if (item.Value.Equals(curBs.Value))
                    {
                        foundBs = item;
                        break;
                    }
                }
                if (foundBs != null)
                {
                    foundBs.OnCheck = null;
                    foundBs.Check = null;
                    foundBs.Checked = true;
                    libClient.AllPaginatedCountAsync(newAttrs.ToString()).ContinueWith(delegate (Task<long> t)
                    {
                        Dispatcher.Invoke(delegate
                        {
                            if(t.Result > 0)
                            {
                                curBs.Label = StringsLocalizer.Localize(curBs.Value) + " (" + t.Result.ToString() + ")";
                            } else
                            {
                                curBs.Label = StringsLocalizer.Localize(curBs.Value);
                            }
                            curBs.Enabled = t.Result > 0;
                        });
                    });
                }
            }
        }

        /// <summary>
        /// Counts axes the same way; errors while updating a label are logged.
        /// </summary>
        private void FilterAxesDropDown_Click(object sender, RoutedEventArgs e)
        {
            foreach (BoolString bs in Filter.MachineAxes)
            {
                bs.Label = StringsLocalizer.Localize(bs.Value);
                bs.Enabled = true;
            }
            var libClient = StcLibraryClientFactory.CreateClient(PublicConstants.SERVER_URL, authorizer.GetAuthorizedHttpClient());

            foreach (BoolString bs in Filter.MachineAxes.GetUnCheckedItems())
            {
                BoolString? curBs = bs;

                var newAttrs = Filter.Clone();

                BoolString? foundBs = null;
                foreach (BoolString item in newAttrs.MachineAxes.GetUnCheckedItems())
                {
                    if (item.Value.Equals(curBs.Value))
                    {
                        foundBs = item;
                        break;
                    }
                }
                if (foundBs != null)
                {
                    foundBs.OnCheck = null;
                    foundBs.Check = null;
                    foundBs.Checked = true;
                    libClient.AllPaginatedCountAsync(newAttrs.ToString()).ContinueWith(delegate (Task<long> t)
                    {
                        try
                        {
                            Dispatcher.Invoke(delegate
                            {
                                if (t.Result > 0)
                                    {
                                        curBs.Label = StringsLocalizer.Localize(curBs.Value) + " (" + t.Result.ToString() + ")";
                                }
                                else
                                    {
                                        curBs.Label = StringsLocalizer.Localize(curBs.Value);
                                    }
                                    Logger.Log("FilterAxesDropDown_Click: " + curBs.Label + " " + t.Result.ToString());
                                    curBs.Enabled = t.Result > 0;
                            });
                        }
                        catch (Exception ex)
                        {
                            Logger.Error(ex);
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Counts tags the same way as the axes drop-down.
        /// </summary>
        private void FilterTagsDropDown_Click(object sender, RoutedEventArgs e)
        {
            foreach (BoolString bs in Filter.Tags)
            {
                bs.Label = StringsLocalizer.Localize(bs.Value);
                bs.Enabled = true;
            }
            var libClient = StcLibraryClientFactory.CreateClient(PublicConstants.SERVER_URL, authorizer.GetAuthorizedHttpClient());

            foreach (BoolString bs in Filter.Tags.GetUnCheckedItems())
            {
                BoolString? curBs = bs;

                var newAttrs = Filter.Clone();

                BoolString? foundBs = null;
                foreach (BoolString item in newAttrs.Tags.GetUnCheckedItems())
                {
                    if (item.Value.Equals(curBs.Value))
                    {
                        foundBs = item;
                        break;
                    }
                }
                if (foundBs != null)
                {
                    foundBs.OnCheck = null;
                    foundBs.Check = null;
                    foundBs.Checked = true;
                    libClient.AllPaginatedCountAsync(newAttrs.ToString()).ContinueWith(delegate (Task<long> t)
                    {
                        try
                        {
                            Dispatcher.Invoke(delegate
                            {
                                if (t.Result > 0)
                                {
                                    curBs.Label = StringsLocalizer.Localize(curBs.Value) + " (" + t.Result.ToString() + ")";
                                }
                                else
                                {
                                    curBs.Label = StringsLocalizer.Localize(curBs.Value);
                                }
                                Logger.Log("FilterAxesDropDown_Click: " + curBs.Label + " " + t.Result.ToString());
                                curBs.Enabled = t.Result > 0;
                            });
                        }
                        catch (Exception ex)
                        {
                            Logger.Error(ex);
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Opens the project from the tile menu; the next handler does the same but resets the
        /// language.
        /// </summary>
        private void TileMenuOpen_Click(object sender, RoutedEventArgs e)
        {
            Presenters.CamProjectPresenter? presenter = (Presenters.CamProjectPresenter)selectedTile.Data;
            OpenProject(presenter, false);
        }

        private void TileMenuOpenResetLanguage_Click(object sender, RoutedEventArgs e)
        {
            Presenters.CamProjectPresenter? presenter = (Presenters.CamProjectPresenter)selectedTile.Data;
            OpenProject(presenter, true);
        }

        /// <summary>
        /// Saves the selected project's file as &lt;safe name&gt;.stc into a folder the user picks,
        /// starting at the desktop. Cancelling the folder dialog does nothing. Cancelling the
        /// progress dialog stops at the next chunk and leaves the partial file. On success, the
        /// saved path is shown for 2 seconds.
        /// </summary>
        private async void TileMenuDownload_Click(object sender, RoutedEventArgs e)
        {
            Presenters.CamProjectPresenter? projectPresenter = (Presenters.CamProjectPresenter)selectedTile.Data;
            string FullURL = PublicConstants.SERVER_URL + "/api/v1" + projectPresenter.DownloadURL;

            string DesktopPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

            CommonOpenFileDialog openFileDialog = new CommonOpenFileDialog();
            openFileDialog.InitialDirectory = DesktopPath;
            openFileDialog.IsFolderPicker = true;
            if (openFileDialog.ShowDialog() == CommonFileDialogResult.Ok)
            {
                DesktopPath = openFileDialog.FileName;
            } else
            {
                return;
            }

            string TempSTCPath = Path.Combine(DesktopPath, MakeSafeFileName(projectPresenter.Name) + ".stc");
            var controller = await this.ShowProgressAsync("Please wait...", "Saving to " + TempSTCPath, isCancelable: true);
            controller.Maximum = 100;
            CancellationTokenSource token = new CancellationTokenSource();
            using (FileStream fileStream = File.Create(TempSTCPath))
            {
                try
                {
                    await DownloadFileAsync(new Uri(FullURL), fileStream, authorizer.GetAuthorizedHttpClient(),
                        token,
                        delegate (long curBytes, long allBytes)
                        {
                            if (allBytes > 0)
                            {
                                controller.SetProgress((100 * curBytes) / allBytes);
                            }
                            if (controller.IsCanceled)
                            {
                                token.Cancel();
                            }
                        }
                    );
                }
                catch (OperationCanceledException) when (controller.IsCanceled)
                {
                    // Cancelled in the dialog: closed below.
                }
            }
            if(controller.IsCanceled)
            {
                await controller.CloseAsync();
                return;
            }
            controller.SetTitle(StringsLocalizer.Localize("Done"));
            controller.SetMessage(StringsLocalizer.Localize("Saved to") + " " + TempSTCPath);
            await RunLongTask(delegate (CancellationToken token)
            {
                Thread.Sleep(2000);
            }, default, false);

            Logger.Log("Saved to " + TempSTCPath);
            await controller.CloseAsync();

        }

        /// <summary>
        /// Asks the server to reindex projects, but only when signed in with one fixed admin login.
        /// It counts the projects matching the filter, fetches them all as one page of that size,
        /// and walks them in page order. Non-public projects are skipped when onlyPublic is set,
        /// ids above startId are passed over, and the walk stops at the first id below stopId when
        /// stopId is above 0. For example, with 1000 and 900, the ids 1005, 1000, 950, 899 reindex
        /// only 1000 and 950.
        /// </summary>
        private async void reindexAll(int startId = 1000, int stopId = 0, bool onlyPublic = true)
        {
            if(authorizer.User.Login.ToLower().Equals("libraryadmin"))
            {
                StcLibraryClient client = StcLibraryClientFactory.CreateClient(PublicConstants.SERVER_URL, authorizer.GetAuthorizedHttpClient());
                try
                {
                    long itemsCount = await client.AllPaginatedCountAsync(Filter.ToString());
                    if (itemsCount > 0)
                    {
                        var page = await client.AllPaginatedAsync(0, (int)itemsCount, Filter.ToString());
                        if (page?.Content != null)
                        {
                            foreach (var item in page.Content)
                            {
                                // Apply the onlyPublic filter
                                if (onlyPublic && item.Visibility != CamProjectVisibility.Public)
                                {
                                    Logger.Log($"Skipping non-public {item.Id}: {item.Name}");
                                    continue;
                                }

                                // Process items within the ID range
                                if (item.Id <= startId)
                                {
                                    if (stopId > 0 && item.Id < stopId)
                                    {
                                        break; // Stop processing once below the stop ID
                                    }
                                    Logger.Log($"Reindexing {item.Id}: {item.Name}");
                                    await client.ReindexAsync(item.Id, item.Name);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                }
            }
        }

        private void Image_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }
    }
}
