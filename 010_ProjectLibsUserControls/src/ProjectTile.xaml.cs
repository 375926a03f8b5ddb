/*
 * Displays one project as a clickable WPF tile. Its dependency properties push the name, machine
 * name, preview image, selection, favourite and loading state into named XAML elements through
 * their change callbacks. A preview image arrives either as raw bytes or as a relative path that
 * is downloaded through one HttpClient shared by every tile, and it is decoded on the control's
 * dispatcher. Selection, hover and favourite state together decide whether the info panel and the
 * star toggle are visible, and the private isSelected flag mirrors Selected so the mouse handlers
 * can read it. Mouse and toggle events are raised again as plain .NET events for the host.
 */
using System;
using System.Drawing;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace ProjectLibsUserControls
{
    public partial class ProjectTile : UserControl
    {

        /// <summary>
        /// Raised from the XAML mouse handlers with the tile as sender and the original mouse event
        /// args. Nothing is raised when no handler is attached.
        /// </summary>
        public event EventHandler? Clicked;
        public event EventHandler? DoubleClicked;

        /// <summary>
        /// Raised after the star toggle changes and Favorite has been updated, so handlers already
        /// see the new Favorite value.
        /// </summary>
        public event EventHandler? FavoriteChecked;
        public event EventHandler? FavoriteUnchecked;

        public string ProjectName
        {
            get { return (string)GetValue(ProjectNameProperty); }
            set { SetValue(ProjectNameProperty, value); }
        }
        /// <summary>
        /// Each change copies the new string straight into tbName. Reading ProjectName still goes
        /// through the dependency property store.
        /// </summary>
        public static readonly DependencyProperty ProjectNameProperty = DependencyProperty.Register("ProjectName", typeof(string), typeof(ProjectTile), new PropertyMetadata(ProjectNameCallBack));
        private static void ProjectNameCallBack(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ProjectTile? dobj = sender as ProjectTile;
            dobj.tbName.Text = (string)e.NewValue;
        }

        public string MachineGroup
        {
            get { return (string)GetValue(MachineGroupProperty); }
            set { SetValue(MachineGroupProperty, value); }
        }
        public static readonly DependencyProperty MachineGroupProperty = DependencyProperty.Register("MachineGroup", typeof(string), typeof(ProjectTile), new PropertyMetadata(MachineGroupCallBack));
        private static void MachineGroupCallBack(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
        }

        public string MachineName
        {
            get { return (string)GetValue(MachineNameProperty); }
            set { SetValue(MachineNameProperty, value); }
        }
        public static readonly DependencyProperty MachineNameProperty = DependencyProperty.Register("MachineName", typeof(string), typeof(ProjectTile), new PropertyMetadata(MachineNameCallBack));
        private static void MachineNameCallBack(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ProjectTile? dobj = sender as ProjectTile;
            dobj.tbMachineName.Text = (string)e.NewValue;
        }

        public string ProjectPreviewURL
        {
            get { return (string)GetValue(ProjectPreviewURLProperty); }
            set { SetValue(ProjectPreviewURLProperty, value); }
        }

        /// <summary>
        /// Holds a path relative to the fixed web service prefix, not a full address. Each change
        /// starts a new download.
        /// </summary>
        public static readonly DependencyProperty ProjectPreviewURLProperty = DependencyProperty.Register("ProjectPreviewURL", typeof(string), typeof(ProjectTile), new PropertyMetadata(ProjectPreviewURLCallBack));

        /// <summary>
        /// Static, so every tile on screen reuses one client and its connection pool instead of
        /// creating a client per tile.
        /// </summary>
        public static HttpClient httpClient = new HttpClient();

        private static async Task<byte[]> DownloadImageAsync(Uri uri)
        {
            byte[] imageBytes = await httpClient.GetByteArrayAsync(uri);
            return imageBytes;
        }

        /// <summary>
        /// This is async void because property callbacks must return void. It returns to WPF at the
        /// first await and finishes later, so several quick changes can overlap and complete in any
        /// order. Any exception from building the URI, downloading or decoding is caught and
        /// dropped.
        /// </summary>
        private static async void ProjectPreviewURLCallBack(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ProjectTile? thisCtrl = sender as ProjectTile;
            // A null new value gives just the prefix, because the null-conditional ToString yields
            // null and string concatenation treats null as empty.
            string url = "https://webservices.example/api/v1" + e.NewValue?.ToString();
            byte[] imageBytes;
            try
            {
                BitmapImage bitmap = null;
                imageBytes = await DownloadImageAsync(new Uri(url));

                byte[] downloadedImage = imageBytes;
                if (downloadedImage != null && downloadedImage.Length > 0)
                {
                    // A BitmapImage is tied to the thread that creates it, so it is built on the
                    // control's dispatcher rather than on whatever thread resumes after the
                    // download.
                    await thisCtrl.Dispatcher.BeginInvoke(delegate ()
                    {

                        bitmap = new BitmapImage();
                        bitmap.BeginInit();
                        bitmap.StreamSource = new MemoryStream(downloadedImage);
                        bitmap.EndInit();
                    });
                }
                else
                {
                    await thisCtrl.Dispatcher.BeginInvoke(delegate ()
                    {

                    });
                }
            }
            catch (Exception ex)
            {
            }
        }

        public string ProjectPreviewModel
        {
            get { return (string)GetValue(ProjectPreviewModelProperty); }
            set { SetValue(ProjectPreviewModelProperty, value); }
        }

        public static readonly DependencyProperty ProjectPreviewModelProperty = DependencyProperty.Register("ProjectPreviewModel", typeof(byte[]), typeof(ProjectTile), new PropertyMetadata(ProjectPreviewModelCallBack));

        /// <summary>
        /// Takes the image as bytes already in memory, so no network call is made. Like the URL
        /// callback it is async void, and any exception from decoding is caught and dropped.
        /// </summary>
        private static async void ProjectPreviewModelCallBack(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ProjectTile? thisCtrl = sender as ProjectTile;
            var bytes = e.NewValue as byte[];
            try
            {
                BitmapImage bitmap = null;

                if (bytes != null && bytes.Length > 0)
                {
                    // Decoding and every element assignment happen inside one dispatcher call, so
                    // the bitmap and the brush are created on the UI thread.
                    await thisCtrl.Dispatcher.BeginInvoke(delegate ()
                    {

                        bitmap = new BitmapImage();
                        bitmap.BeginInit();
                        bitmap.StreamSource = new MemoryStream(bytes);
                        bitmap.EndInit();
                        thisCtrl.imgPreviewModel.ImageSource = bitmap;

                        // The border behind the image is filled with the colour of the image's
                        // top-left pixel. For example, a picture whose corner is white (A255,
                        // R255, G255, B255) sits on a white border, so its edges blend in.
                        System.Drawing.Color col;
                        col = BitMapHelper.BitmapImage2Bitmap(bitmap).GetPixel(0, 0);
                        thisCtrl.ImageBorder.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(col.A, col.R, col.G, col.B));
                    });
                }
                else
                {
                    // Null or empty bytes clear the preview instead of keeping the previous image.
                    await thisCtrl.Dispatcher.BeginInvoke(delegate ()
                    {
                        thisCtrl.imgPreviewModel.ImageSource = null;
                    });
                }
            }
            catch (Exception ex)
            {
            }
        }

        public object Data
        {
            get { return GetValue(DataProperty); }
            set { SetValue(DataProperty, value); }
        }
        public static readonly DependencyProperty DataProperty = DependencyProperty.Register("Data", typeof(object), typeof(ProjectTile));

        public bool Selected
        {
            get { return (bool)GetValue(SelectedProperty); }
            set { SetValue(SelectedProperty, value); }
        }
        public static readonly DependencyProperty SelectedProperty = DependencyProperty.Register("Selected", typeof(bool), typeof(ProjectTile), new PropertyMetadata(SelectedCallBack));

        /// <summary>
        /// Mirrors Selected so the hover handlers can check selection without reading the
        /// dependency property.
        /// </summary>
        private bool isSelected = false;
        /// <summary>
        /// Selecting only shows the selection border. Deselecting also hides the info panel, and
        /// hides the star unless the project is a favourite, which matches what MouseLeave does for
        /// an unselected tile.
        /// </summary>
        private static void SelectedCallBack(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ProjectTile? dobj = sender as ProjectTile;
            if ((bool)e.NewValue)
            {
                dobj.selecterBorder.Visibility = Visibility.Visible;

                dobj.isSelected = true;
            }
            else
            {
                dobj.selecterBorder.Visibility = Visibility.Hidden;
                dobj.stcpnlInfo.Visibility = Visibility.Hidden;

                if (!dobj.Favorite)
                {
                    dobj.toggleFavorite.Visibility = Visibility.Hidden;
                }

                dobj.isSelected = false;
            }
        }

        /// <summary>
        /// WPF bindings and styles call SetValue directly and skip this setter. The star visibility
        /// below therefore only updates when code assigns Favorite through the property, as the
        /// toggle handlers do, while FavoriteCallBack runs in both cases.
        /// </summary>
        public bool Favorite
        {
            get { return (bool)GetValue(FavoriteProperty); }
            set
            {
                SetValue(FavoriteProperty, value);
                if (value)
                {
                    toggleFavorite.Visibility = Visibility.Visible;
                }
                else
                {
                    // A non-favourite hides the star only when the tile is not selected. A
                    // selected tile keeps the star visible so it can still be toggled.
                    if (!isSelected)
                    {
                        toggleFavorite.Visibility = Visibility.Hidden;
                    }
                }
            }
        }
        public static readonly DependencyProperty FavoriteProperty = DependencyProperty.Register("Favorite", typeof(bool), typeof(ProjectTile), new PropertyMetadata(FavoriteCallBack));
        /// <summary>
        /// Keeps the toggle's checked state and the star colour in step with Favorite: gold (250,
        /// 219, 20) when true, white when false. Setting IsChecked to the value it already holds
        /// raises no new Checked or Unchecked event, so this callback and the toggle handlers do
        /// not loop.
        /// </summary>
        private static void FavoriteCallBack(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ProjectTile? dobj = sender as ProjectTile;
            bool ev = (bool)e.NewValue;

            dobj.toggleFavorite.IsChecked = ev;
            if (ev)
            {
                dobj.toggleFavoriteStar.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(250, 219, 20));
            }
            else
            {
                dobj.toggleFavoriteStar.Foreground = new SolidColorBrush(System.Windows.Media.Colors.White);
            }
        }

        public bool IsLoading
        {
            get { return (bool)GetValue(IsLoadingProperty); }
            set { SetValue(IsLoadingProperty, value); }
        }
        public static readonly DependencyProperty IsLoadingProperty = DependencyProperty.Register("IsLoading", typeof(bool), typeof(ProjectTile), new PropertyMetadata(IsLoadingCallBack));
        private static void IsLoadingCallBack(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ProjectTile? dobj = sender as ProjectTile;
            if ((bool)e.NewValue)
            {
                dobj.progressBarLoadingPanel.Visibility = Visibility.Visible;
            }
            else
            {
                dobj.progressBarLoadingPanel.Visibility = Visibility.Hidden;
            }
        }
        public int LoadingProgress
        {
            get { return (int)GetValue(LoadingProgressProperty); }
            set { SetValue(LoadingProgressProperty, value); }
        }
        public static readonly DependencyProperty LoadingProgressProperty = DependencyProperty.Register("LoadingProgress", typeof(int), typeof(ProjectTile), new PropertyMetadata(LoadingProgressCallBack));
        /// <summary>
        /// Only values strictly between 0 and 100 give a determinate bar. For example, 50 sets the
        /// bar to 50, while 0, 100 or anything outside that range switches the bar to indeterminate
        /// and leaves its Value unchanged.
        /// </summary>
        private static void LoadingProgressCallBack(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ProjectTile? dobj = sender as ProjectTile;

            int value = (int)e.NewValue;
            if (value > 0 && value < 100)
            {
                dobj.progressBarLoading.IsIndeterminate = false;
                dobj.progressBarLoading.Value = value;
            }
            else
            {
                dobj.progressBarLoading.IsIndeterminate = true;
            }
        }

        private void UserControl_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (Clicked != null)
            {
                Clicked.Invoke(this, e);
            }
        }

        public ProjectTile()
        {
            InitializeComponent();
            // Reads Favorite right after the XAML elements exist. The star is shown only if the
            // value is already true at this point.
            if (Favorite)
            {
                toggleFavorite.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Hovering always reveals the info panel and the star, whatever the selection or favourite
        /// state.
        /// </summary>
        private void brdr_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            stcpnlInfo.Visibility = Visibility.Visible;
            toggleFavorite.Visibility = Visibility.Visible;
        }

        private void brdr_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // A selected tile keeps its info panel and star on screen after the pointer leaves.
            // SelectedCallBack hides them when the tile is deselected.
            if(isSelected)
            {
                return;
            }
            stcpnlInfo.Visibility = Visibility.Hidden;

            if (!Favorite)
            {
                toggleFavorite.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Favorite is set before the event fires, so subscribers read the updated state.
        /// </summary>
        private void toggleFavorite_Checked(object sender, RoutedEventArgs e)
        {
            Favorite = true;
            if (FavoriteChecked != null)
            {
                FavoriteChecked.Invoke(this, e);
            }
        }

        private void toggleFavorite_Unchecked(object sender, RoutedEventArgs e)
        {
            Favorite = false;
            if (FavoriteUnchecked != null)
            {
                FavoriteUnchecked.Invoke(this, e);
            }
        }
        private void UserControl_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (DoubleClicked != null)
            {
                DoubleClicked.Invoke(this, e);
            }
        }
    }
}
