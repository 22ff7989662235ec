/*
 * Hosts a rich text editor with font size and font family pickers, an image insertion button and
 * text serialization. UserControl_Loaded fills both pickers and picks their defaults, and the two
 * SelectionChanged handlers apply the picked value to the editor's current selection. GetXaMLStr64
 * turns the whole document into a Base64 string. LoadXamlStr64 reads such a string back into this
 * editor, and GetRichTextboxFromXamlStr64 reads one into a new editor. Both readers pick the
 * format from the decoded bytes, so content saved as a XAML package or as plain XAML loads either
 * way.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace TelvoLin.GlobalUserControls
{
    /// <summary>
    /// Interaction logic for RichDataControl.xaml
    /// </summary>
    public partial class RichDataControl : UserControl
    {
        public RichDataControl()
        {
            InitializeComponent();
        }


        private void cmbFontSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // RemovedItems is empty on the first selection, so the default 16 set in
            // UserControl_Loaded picks the size without restyling any text; later changes apply to
            // the selected text.
            if (e.RemovedItems.Count > 0 && richTb.Selection != null)
            {
                double fontSize;
                if (double.TryParse(cmbFontSize.SelectedItem.ToString(), out fontSize))
                {
                    richTb.Selection.ApplyPropertyValue(RichTextBox.FontSizeProperty,
                                                        fontSize);
                }
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            List<double> listFs = new List<double>();
            listFs.Add(6.0);
            listFs.Add(7.0);
            listFs.Add(10.0);
            listFs.Add(11.0);
            listFs.Add(12.0);
            listFs.Add(13.0);
            listFs.Add(14.0);
            listFs.Add(15.0);
            listFs.Add(16.0);
            listFs.Add(18.0);
            listFs.Add(20.0);
            listFs.Add(24.0);
            listFs.Add(32.0);
            listFs.Add(36.0);
            listFs.Add(42.0);
            listFs.Add(48.0);
            listFs.Add(56.0);
            listFs.Add(72.0);

            cmbFontSize.ItemsSource = listFs;
            // 16.0 is in the list, so First finds a match.
            cmbFontSize.SelectedValue = listFs.First(p=>p==16.0);

            // Sorting by name gives the list a stable alphabetical order in the picker.
            List<FontFamily> lstFonts = Fonts.SystemFontFamilies.OrderBy(p => p.ToString()).ToList();
            cmbFontName.ItemsSource = lstFonts;
            // "2  Nazanin" is preferred when it is installed, with Arial as the fallback.
            if ((from p in lstFonts
                 where p.ToString() == "2  Nazanin"
                 select p).Count() > 0)
            {
                cmbFontName.SelectedValue = (from p in lstFonts
                                             where p.ToString() == "2  Nazanin" 
                                             select p).First();
                
            }
            else cmbFontName.SelectedValue=(from p in lstFonts
                                             where p.ToString() == "Arial"
                                             select p).First();
        }

        private void cmbFontName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cmbFontName.SelectedIndex <= -1)
                return;
            // Setting SelectedValue in UserControl_Loaded also raises this handler, so the chosen
            // default font goes to the caret position at load.
            richTb.Selection.ApplyPropertyValue(
                Inline.FontFamilyProperty, cmbFontName.SelectedItem as FontFamily);
        }

        public string GetXaMLStr64()
        {
            TextRange range = new TextRange(richTb.Document.ContentStart, richTb.Document.ContentEnd);


            // An editor with no text yields an empty string rather than an encoded empty document.
            if (string.IsNullOrEmpty(range.Text))
                return string.Empty;
            byte[] serializedData;
            using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
            {
                // A XAML package keeps inserted images, which plain XAML drops.
                range.Save(stream, DataFormats.XamlPackage);
                serializedData = stream.ToArray();
            }
            // Base64 of the package bytes, so the host can store the content as plain text.
            // LoadXamlStr64 and GetRichTextboxFromXamlStr64 reverse this.
            return Convert.ToBase64String(serializedData);
        }

        public void LoadXamlStr64(string xaml)
        {
            // An empty input leaves the current content as it is.
            if (string.IsNullOrEmpty(xaml))
                return;
            // The range covers the whole document, so Load replaces all existing content.
            TextRange range = new TextRange(richTb.Document.ContentStart, richTb.Document.ContentEnd);
            
             // Input that is not valid Base64 makes this throw a FormatException before the
             // document is touched.
             byte[] serializedData = Convert.FromBase64String(xaml);
            
             using (System.IO.MemoryStream xamlStream = new System.IO.MemoryStream(serializedData))
            {
                range.Load(xamlStream, DataFormatOf(serializedData));
            }
        }

        public static RichTextBox GetRichTextboxFromXamlStr64(string xamlStr64)
        {
            // An empty input yields an empty editor, matching what GetXaMLStr64 returns for an
            // empty document.
            if (string.IsNullOrEmpty(xamlStr64))
                return new RichTextBox();
            
            RichTextBox rtb=new RichTextBox();
            TextRange range = new TextRange(rtb.Document.ContentStart, rtb.Document.ContentEnd);


             byte[] serializedData = Convert.FromBase64String(xamlStr64);

             using (System.IO.MemoryStream xamlStream = new System.IO.MemoryStream(serializedData))
             {
                 range.Load(xamlStream, DataFormatOf(serializedData));
             }
            return rtb;
        }

        /// <summary>
        /// A package starts with the zip signature "PK"; content saved as plain XAML still loads.
        /// </summary>
        private static string DataFormatOf(byte[] serializedData)
        {
            // The length check keeps both indexes in range. For example, bytes 0x50 0x4B ("PK")
            // select XamlPackage, while text that starts with "<" falls back to Xaml.
            return serializedData.Length > 1 && serializedData[0] == 'P' && serializedData[1] == 'K'
                ? DataFormats.XamlPackage : DataFormats.Xaml;
        }

        private void btnInsertImage_Click(object sender, RoutedEventArgs e)
        {
            Image im = SelectImage();
            if (im == null)
                return;
            // Moving to an insertion position gives the Figure constructor a valid point to insert
            // at, so the image lands at the caret.
            TextPointer position = richTb.CaretPosition.GetInsertionPosition(LogicalDirection.Forward);
            Figure fig = new Figure(new BlockUIContainer(im), position);
            

            // The figure is anchored at the top left of the content, and text flows around it on
            // both sides.
            fig.HorizontalAnchor = FigureHorizontalAnchor.ContentLeft;
            fig.VerticalAnchor = FigureVerticalAnchor.ContentTop;
            fig.WrapDirection = WrapDirection.Both;
        }

        private Image SelectImage()
        {
            //open dialogue to get the image path
            System.Windows.Forms.OpenFileDialog ofd = new System.Windows.Forms.OpenFileDialog();
            // Only OK returns an image; a cancelled dialog returns null, and the click handler
            // then does nothing.
            if (ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string imagePath = ofd.FileName;
                var imageSource = new System.Windows.Media.Imaging.BitmapImage(new Uri(imagePath, UriKind.Absolute));
  
                // Width and Height are taken from the bitmap's own size, so the image shows at its
                // natural size inside the figure.
                return new Image() { Source = imageSource ,Width=imageSource.Width,Height=imageSource.Height};
            }
            return null;
        }
    }
}
