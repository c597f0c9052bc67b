using System.Windows;

namespace VisualEditor
{
    public partial class MainWindow
    {
        /// <summary>
        /// Присоединенные свойства фигур: адрес устройства, имя и таблица событий, файлы
        /// изображения и кнопки-ссылки.
        /// </summary>
        public static class Prop
        {
            #region Адрес устройства

            /// <summary>
            /// Central console address (CC). An element bound to a device has a non-zero value.
            /// </summary>
            public static readonly DependencyProperty CCAdrProperty =
                DependencyProperty.RegisterAttached("CCAdr", typeof(byte), typeof(Prop), new PropertyMetadata((byte)0));

            public static byte GetCCAdr(DependencyObject obj) => (byte)obj.GetValue(CCAdrProperty);

            public static void SetCCAdr(DependencyObject obj, byte value) => obj.SetValue(CCAdrProperty, value);

            /// <summary>
            /// Section address (CS).
            /// </summary>
            public static readonly DependencyProperty CSAdrProperty =
                DependencyProperty.RegisterAttached("CSAdr", typeof(byte), typeof(Prop), new PropertyMetadata((byte)0));

            public static byte GetCSAdr(DependencyObject obj) => (byte)obj.GetValue(CSAdrProperty);

            public static void SetCSAdr(DependencyObject obj, byte value) => obj.SetValue(CSAdrProperty, value);

            /// <summary>
            /// Device address (PP); 0 marks the section's own element.
            /// </summary>
            public static readonly DependencyProperty PPAdrProperty =
                DependencyProperty.RegisterAttached("PPAdr", typeof(byte), typeof(Prop), new PropertyMetadata((byte)0));

            public static byte GetPPAdr(DependencyObject obj) => (byte)obj.GetValue(PPAdrProperty);

            public static void SetPPAdr(DependencyObject obj, byte value) => obj.SetValue(PPAdrProperty, value);

            /// <summary>
            /// Input of the device: 0-3 are the loops and lines, 4 is the device itself.
            /// </summary>
            public static readonly DependencyProperty IOProperty =
                DependencyProperty.RegisterAttached("IO", typeof(byte), typeof(Prop), new PropertyMetadata((byte)0));

            public static byte GetIO(DependencyObject obj) => (byte)obj.GetValue(IOProperty);

            public static void SetIO(DependencyObject obj, byte value) => obj.SetValue(IOProperty, value);

            #endregion

            #region Описание устройства

            /// <summary>
            /// Name of the device, section or input.
            /// </summary>
            public static readonly DependencyProperty IDProperty =
                DependencyProperty.RegisterAttached("ID", typeof(string), typeof(Prop), new PropertyMetadata(null));

            public static string GetID(DependencyObject obj) => (string)obj.GetValue(IDProperty);

            public static void SetID(DependencyObject obj, string value) => obj.SetValue(IDProperty, value);

            /// <summary>
            /// Element kind: "IINP" for an input, "DINF" for a device or section.
            /// </summary>
            public static readonly DependencyProperty DevTypeProperty =
                DependencyProperty.RegisterAttached("DevType", typeof(string), typeof(Prop), new PropertyMetadata(null));

            public static string GetDevType(DependencyObject obj) => (string)obj.GetValue(DevTypeProperty);

            public static void SetDevType(DependencyObject obj, string value) => obj.SetValue(DevTypeProperty, value);

            /// <summary>
            /// Name of the event table (rename list) the element uses; null for none.
            /// </summary>
            public static readonly DependencyProperty CustomNamesProperty =
                DependencyProperty.RegisterAttached("CustomNames", typeof(string), typeof(Prop), new PropertyMetadata(null));

            public static string GetCustomNames(DependencyObject obj) => (string)obj.GetValue(CustomNamesProperty);

            public static void SetCustomNames(DependencyObject obj, string value) => obj.SetValue(CustomNamesProperty, value);

            #endregion

            #region Файлы

            /// <summary>
            /// Full path of the picture shown by an ImageBorder.
            /// </summary>
            public static readonly DependencyProperty ImageFilenameProperty =
                DependencyProperty.RegisterAttached("ImageFilename", typeof(string), typeof(Prop), new PropertyMetadata(null));

            public static string GetImageFilename(DependencyObject obj) => (string)obj.GetValue(ImageFilenameProperty);

            public static void SetImageFilename(DependencyObject obj, string value) => obj.SetValue(ImageFilenameProperty, value);

            /// <summary>
            /// Screen file (name without extension) a ButtonLinkBorder links to.
            /// </summary>
            public static readonly DependencyProperty ButtonFilenameProperty =
                DependencyProperty.RegisterAttached("ButtonFilename", typeof(string), typeof(Prop), new PropertyMetadata(null));

            public static string GetButtonFilename(DependencyObject obj) => (string)obj.GetValue(ButtonFilenameProperty);

            public static void SetButtonFilename(DependencyObject obj, string value) => obj.SetValue(ButtonFilenameProperty, value);

            #endregion
        }
    }
}
