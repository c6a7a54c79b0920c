/*
 * Picks this window's icon and background colours from a string stored in the application
 * properties before the window is built, then handles one keyboard shortcut. The constructor reads
 * that value and defaults it when it is absent. For each recognised name it loads a matching
 * image, recolours the second stop of a shared gradient resource and sets the animation's start
 * and end colours. An unrecognised value leaves the icon, gradient and animation as they were
 * declared.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;


namespace pBuild_WelcomePage
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public System.Windows.Threading.DispatcherTimer timer;
        public MainWindow()
        {
            InitializeComponent();

            // Shows a span from 2014 to the current year on the local clock.
            yearTbx.Text = "2014-" + DateTime.Now.Year;
            string arg = Application.Current.Properties["ArbitraryArgName"] as string;
            // This checks the property itself, not the cast result, so a non-string value leaves
            // arg null without applying the default, and no branch below matches.
            if (Application.Current.Properties["ArbitraryArgName"] == null)
            {
                arg = "pFind";
            }

            // FindResource throws if the key is missing, and the edits to stop 1 below need the
            // brush to have at least two stops.
            LinearGradientBrush grad = (LinearGradientBrush)this.FindResource("MyGradientBackground");
            GradientStopCollection gsc = grad.GradientStops;

            if (arg == "pFind")
            {
                // The relative URI is resolved against the application's base, so the image file
                // must exist at that path.
                Uri uri = new Uri("images\\pFind.png", UriKind.RelativeOrAbsolute);
                BitmapImage img = new BitmapImage(uri);
                this.Icon = img;
                this.ico_image.Source = img;
            
                // Using LinearGradientBrush to create an animation  
                animation.From = System.Windows.Media.Colors.Tomato;
                animation.To = System.Windows.Media.Colors.Crimson;
            }
            else if (arg == "pBuild")
            {
                Uri uri = new Uri("images\\pBuild.png", UriKind.RelativeOrAbsolute);
                BitmapImage img = new BitmapImage(uri);
                this.Icon = img;
                this.ico_image.Source = img;
                // This writes into the resource brush, so anything else using that resource sees
                // the new colour; the default branch keeps its declared colour.
                gsc[1].Color = System.Windows.Media.Colors.RoyalBlue;
                // Using LinearGradientBrush to create an animation  
                animation.From = gsc[1].Color;
                animation.To = System.Windows.Media.Colors.LightSkyBlue;
            }
            else if (arg == "pTop")
            {
                Uri uri = new Uri("images\\ptop.png", UriKind.RelativeOrAbsolute);
                BitmapImage img = new BitmapImage(uri);
                this.Icon = img;
                this.ico_image.Source = img;
                gsc[1].Color = System.Windows.Media.Colors.LightGreen;
                // Using LinearGradientBrush to create an animation  
                animation.From = gsc[1].Color;
                animation.To = System.Windows.Media.Colors.LightSeaGreen;
            }
            else if (arg == "pLink")
            {
                Uri uri = new Uri("images\\pLink_2.png", UriKind.RelativeOrAbsolute);
                BitmapImage img = new BitmapImage(uri);
                this.Icon = img;
                this.ico_image.Source = img;
                gsc[1].Color = System.Windows.Media.Colors.Chocolate;
                // Using LinearGradientBrush to create an animation  
                animation.From = gsc[1].Color;
                animation.To = System.Windows.Media.Colors.Chocolate;
            }
            else if (arg == "pGlyco")
            {
                Uri uri = new Uri("images\\pGlyco.png", UriKind.RelativeOrAbsolute);
                BitmapImage img = new BitmapImage(uri);
                this.Icon = img;
                this.ico_image.Source = img;
                gsc[1].Color = System.Windows.Media.Colors.SpringGreen;
                // Using LinearGradientBrush to create an animation  
                animation.From = gsc[1].Color;
                animation.To = System.Windows.Media.Colors.SpringGreen;
            }
        }
    
              
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // While Alt is held, WPF reports the key through SystemKey rather than Key. The
            // equality requires Alt alone, so Ctrl+Alt+Space is not caught.
            if (Keyboard.Modifiers == ModifierKeys.Alt && e.SystemKey == Key.Space)
            {
                // Marking Alt+Space handled keeps it from further processing.
                e.Handled = true; return;
            }

            e.Handled = false;
        }
    }
}
