namespace ShotAnalyzer.Controls.Diary {
    using ShotAnalyzer.Anlagen.Events;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Resources;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Documents;
    using System.Windows.Ink;
    using System.Windows.Input;
    using System.Windows.Markup;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Imaging;
    using System.Windows.Media.Media3D;
    using System.Windows.Media.TextFormatting;
    
    
    /// <summary>
    /// DiaryCommonDatasControl
    /// </summary>
    public partial class DiaryCommonDatasControl : System.Windows.Controls.UserControl {
        
        private ShotAnalyzer.BE.DiaryConfig mConfig;
        
        private ShotAnalyzer.BLL.LanguageProvider mLanguageProvider;
        
        /// <summary>
        /// Konstruktor der Control-Klasse
        /// </summary>
        public DiaryCommonDatasControl() {
            this.InitializeComponent();
            this.ImageSelector.OnSelected += new ShotAnalyzer.Anlagen.Events.ImageSelected(this.OnImageSelected);
            this.InitControl();
        }
        
        /// <summary>
        /// Initialisierung der Klasse
        /// </summary>
        public void InitControl() {
            this.SetLanguage();

            // Konfiguration
            this.mConfig = BLL.ProviderFactory.Instance.ConfigurationProvider.ActualConfig.Diary;
            if (this.mConfig == null) {
                this.mConfig = new BE.DiaryConfig();
                BLL.ProviderFactory.Instance.ConfigurationProvider.ActualConfig.Diary = this.mConfig;
            }

            // Bilder füllen
            List<string> images = this.GetImages("Weather");
            string image = images[this.mConfig.Weather];
            this.Wetter_Image.Source = this.GetPicture(image);

            images = this.GetImages("Wind");
            image = images[this.mConfig.Wind];
            this.Wind_Image.Source = this.GetPicture(image);

            images = this.GetImages("Emotion");
            image = images[this.mConfig.Emotion];
            this.Emotion_Image.Source = this.GetPicture(image);

            images = this.GetImages("Brightness");
            image = images[this.mConfig.Brightness];
            this.Brightness_Image.Source = this.GetPicture(image);

            images = this.GetImages("Filter");
            image = images[this.mConfig.SightColor];
            this.SightColor_Image.Source = this.GetPicture(image);

            this.Sight_Text.Text = this.mConfig.SightDiameter;

            images = this.GetImages("Poly");
            image = images[this.mConfig.SightPoly];
            this.SightPoly_Image.Source = this.GetPicture(image);

            images = this.GetImages("Filter");
            image = images[this.mConfig.TunnelColor];
            this.TunnelColor_Image.Source = this.GetPicture(image);

            this.Tunnel_Text.Text = this.mConfig.TunnelDiameter;

            this.Munition_Text.Text = this.mConfig.Munition;
            this.Temperatur_Text.Text = this.mConfig.Temperatur;
        }
        
        /// <summary>
        /// Sprache zur Anzege bringen
        /// </summary>
        private void SetLanguage() {
            this.mLanguageProvider = BLL.ProviderFactory.Instance.LanguageProvider;
            this.Sight_Title.Content = this.mLanguageProvider.GetText("Text71");
            this.SightColor_Title.Content = this.mLanguageProvider.GetText("Text57");

            this.Tunnel_Title.Content = this.mLanguageProvider.GetText("Text104");
            this.TunnelColor_Title.Content = this.mLanguageProvider.GetText("Text57");

            this.Wetter_Title.Content = this.mLanguageProvider.GetText("Text329");
            this.Wind_Title.Content = this.mLanguageProvider.GetText("Text330");
            this.Emotion_Title.Content = this.mLanguageProvider.GetText("Text331");
            this.Brightness_Title.Content = this.mLanguageProvider.GetText("Text332");
            this.Temperatur_Title.Content = this.mLanguageProvider.GetText("Text333");

            this.Munition_Title.Content = this.mLanguageProvider.GetText("Text348");
        }
        
        /// <summary>
        /// Bildliste anhand der Bildart holen
        /// </summary>
        /// <param name="imageArt">
        /// Bildart
        /// </param>
        /// <returns>
        /// Liste mit den Bildern
        /// </returns>
        private List<string> GetImages(string imageArt) {
            Assembly executingAssembly = Assembly.GetExecutingAssembly();
            string streamName = executingAssembly.GetName().Name + ".g.resources";
            using (Stream s = executingAssembly.GetManifestResourceStream(streamName))
            using (ResourceReader r = new ResourceReader(s)) {
                return r.Cast<DictionaryEntry>()
                    .Select(entry => (string)entry.Key)
                    .Where(n => n.StartsWith(("Images/" + imageArt + "/").ToLower()))
                    .OrderBy(n => n)
                    .ToList();
            }
        }
        
        /// <summary>
        /// Mouse Click Image-Selektor Wetter
        /// </summary>
        /// <param name="sender">
        /// Auslösendes Control
        /// </param>
        /// <param name="e">
        /// Parameter für Mouse-Event
        /// </param>
        private void Wetter_Image_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            this.ImageSelector.RowHeight = 40;
            this.InitImageSelector("Weather");
        }
        
        /// <summary>
        /// Initialisieren des Image Selektors
        /// </summary>
        /// <param name="imageart">
        /// Art des Bildes -> Dazu gehört die Tabelle
        /// </param>
        private void InitImageSelector(string imageart) {
            this.ImageSelector.ImageArt = imageart;
            this.ImageSelector.Images = new List<string>();
            List<string> images = this.GetImages(this.ImageSelector.ImageArt);
            foreach (string image in images) {
                this.ImageSelector.Images.Add(image);
            }

            this.ImageSelector.InitControl();
            this.ImageSelector.SetValue(Panel.ZIndexProperty, 9999);
            this.ImageSelector.Visibility = Visibility.Visible;
        }
        
        /// <summary>
        /// Zurückliefern eines Bildes als BitmapImage
        /// </summary>
        /// <param name="name">
        /// Name des Bildes
        /// </param>
        /// <returns>
        /// BitmapImage-Instanz
        /// </returns>
        private BitmapImage GetPicture(string name) {
            string filename = "pack://application:,,,/ShotAnalyzer;component/" + name;
            BitmapImage returnWert = new BitmapImage(new Uri(filename));
            return returnWert;
        }

        /// <summary>
        /// Event für Image-Selektor
        /// </summary>
        /// <param name="sender">
        /// Auslösendes Control
        /// </param>
        /// <param name="e">
        /// Erweiterte Parameter für Image-Selektion
        /// </param>
        private void OnImageSelected(object sender, SelectionArgs e) {
            if (e.ImageArt == "Weather") {
                this.Wetter_Image.Source = this.GetPicture(e.ImageName);
                BLL.ProviderFactory.Instance.ConfigurationProvider.ActualConfig.Diary.Weather = e.Index;
            }

            if (e.ImageArt == "Wind") {
                this.Wind_Image.Source = this.GetPicture(e.ImageName);
                BLL.ProviderFactory.Instance.ConfigurationProvider.ActualConfig.Diary.Wind = e.Index;
            }

            if (e.ImageArt == "Emotion") {
                this.Emotion_Image.Source = this.GetPicture(e.ImageName);
                BLL.ProviderFactory.Instance.ConfigurationProvider.ActualConfig.Diary.Emotion = e.Index;
            }

            if (e.ImageArt == "Brightness") {
                this.Brightness_Image.Source = this.GetPicture(e.ImageName);
                BLL.ProviderFactory.Instance.ConfigurationProvider.ActualConfig.Diary.Brightness = e.Index;
            }

            if (e.ImageArt == "Filter" && this.ImageSelector.IsSightFilter) {
                this.SightColor_Image.Source = this.GetPicture(e.ImageName);
                BLL.ProviderFactory.Instance.ConfigurationProvider.ActualConfig.Diary.SightColor = e.Index;
            }

            if (e.ImageArt == "Filter" && this.ImageSelector.IsTunnelFilter) {
                this.TunnelColor_Image.Source = this.GetPicture(e.ImageName);
                BLL.ProviderFactory.Instance.ConfigurationProvider.ActualConfig.Diary.TunnelColor = e.Index;
            }

            if (e.ImageArt == "Poly") {
                this.SightPoly_Image.Source = this.GetPicture(e.ImageName);
                BLL.ProviderFactory.Instance.ConfigurationProvider.ActualConfig.Diary.SightPoly = e.Index;
            }

            BLL.ProviderFactory.Instance.ConfigurationProvider.Save();
        }
        
        /// <summary>
        /// Mouse Click Image-Selektor Wind
        /// </summary>
        /// <param name="sender">
        /// Auslösendes Control
        /// </param>
        /// <param name="e">
        /// Parameter für Mouse-Event
        /// </param>
        private void Wind_Image_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            this.ImageSelector.RowHeight = 60;
            this.InitImageSelector("Wind");
        }
        
        /// <summary>
        /// Mouse Click Image-Selektor Emotion
        /// </summary>
        /// <param name="sender">
        /// Auslösendes Control
        /// </param>
        /// <param name="e">
        /// Parameter für Mouse-Event
        /// </param>
        private void Emotion_Image_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            this.ImageSelector.RowHeight = 60;
            this.InitImageSelector("Emotion");
        }
        
        /// <summary>
        /// Mouse Click Image-Selektor Brightness
        /// </summary>
        /// <param name="sender">
        /// Auslösendes Control
        /// </param>
        /// <param name="e">
        /// Parameter für Mouse-Event
        /// </param>
        private void Brightness_Image_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            this.ImageSelector.RowHeight = 60;
            this.InitImageSelector("Brightness");
        }
        
        /// <summary>
        /// Mouse Click Image-Selektor Visierungsfilter
        /// </summary>
        /// <param name="sender">
        /// Auslösendes Control
        /// </param>
        /// <param name="e">
        /// Parameter für Mouse-Event
        /// </param>
        private void Sight_Image_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            this.ImageSelector.RowHeight = 60;
            this.ImageSelector.IsSightFilter = true;
            this.ImageSelector.IsTunnelFilter = false;
            this.InitImageSelector("Filter");
        }
        
        /// <summary>
        /// Mouse Click Image-Selektor Tunnelfilter
        /// </summary>
        /// <param name="sender">
        /// Auslösendes Control
        /// </param>
        /// <param name="e">
        /// Parameter für Mouse-Event
        /// </param>
        private void Tunnel_Image_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            this.ImageSelector.RowHeight = 60;
            this.ImageSelector.IsTunnelFilter = true;
            this.ImageSelector.IsSightFilter = false;
            this.InitImageSelector("Filter");
        }
        
        /// <summary>
        /// OnTextChanged Event für Temperatur-TextBox
        /// </summary>
        /// <param name="sender">
        /// Auslösendes Control
        /// </param>
        /// <param name="e">
        /// Parameter für Events, die mit TextBoxen zu tun haben
        /// </param>
        private void Temperatur_Text_OnTextChanged(object sender, TextChangedEventArgs e) {
            if (BLL.ProviderFactory.Instance.ConfigurationProvider.ActualConfig.Diary != null) {
                BLL.ProviderFactory.Instance.ConfigurationProvider.ActualConfig.Diary.Temperatur = this.Temperatur_Text.Text;
                // Configuration-Änderung des Tagebuches wird nicht übernommen, da dieses Event
                // nach jeden gedruckten Zeichen kommt - aus diesem Grund beim Verlassen der
                // Textbox die Konfiguration speichern
                // -> OnLostFocus
            }
        }
        
        /// <summary>
        /// OnTextChanged Event für Munition-TextBox
        /// </summary>
        /// <param name="sender">
        /// Auslösendes Control
        /// </param>
        /// <param name="e">
        /// Parameter für Events, die mit TextBoxen zu tun haben
        /// </param>
        private void Munition_Text_OnTextChanged(object sender, TextChangedEventArgs e) {
            if (BLL.ProviderFactory.Instance.ConfigurationProvider.ActualConfig.Diary != null) {
                BLL.ProviderFactory.Instance.ConfigurationProvider.ActualConfig.Diary.Munition = this.Munition_Text.Text;
                // Configuration-Änderung des Tagebuches wird nicht übernommen, da dieses Event
                // nach jeden gedruckten Zeichen kommt - aus diesem Grund beim Verlassen der
                // Textbox die Konfiguration speichern
                // -> OnLostFocus
            }
        }

        private void Tunnel_Text_OnTextChanged(object sender, TextChangedEventArgs e) {
            if (BLL.ProviderFactory.Instance.ConfigurationProvider.ActualConfig.Diary != null) {
                BLL.ProviderFactory.Instance.ConfigurationProvider.ActualConfig.Diary.TunnelDiameter = this.Tunnel_Text.Text;
            }
        }

        private void Sight_Text_OnTextChanged(object sender, TextChangedEventArgs e) {
            if (BLL.ProviderFactory.Instance.ConfigurationProvider.ActualConfig.Diary != null) {
                BLL.ProviderFactory.Instance.ConfigurationProvider.ActualConfig.Diary.SightDiameter = this.Sight_Text.Text;
            }
        }

        private void SightPoly_Image_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            this.ImageSelector.RowHeight = 60;
            this.ImageSelector.IsSightFilter = true;
            this.ImageSelector.IsTunnelFilter = false;
            this.InitImageSelector("Poly");
        }

        private void SaveText_OnLostFocus(object sender, RoutedEventArgs e) {
            // Save Config
            BLL.ProviderFactory.Instance.ConfigurationProvider.Save();
        }
    }
}
