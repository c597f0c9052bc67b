/*
 * A WPF dialog edits a named table of state captions (norm, failure, warning, fire, blocking and
 * others for loops, lines, outputs and the device) along with an icon colour. The constructor
 * fills default captions and copies the selected colour into IconColor. A caller may then pass an
 * existing panel to InitializeValues to load its captions. On save the dialog packs the name and
 * every caption into FinalResult and closes with a true dialog result. Captions are matched
 * between the panel and the text boxes by each text box's Name, so those XAML names act as the
 * keys of the stored data.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace VisualEditor
{
    /// <summary>
    /// Логика взаимодействия для CustomNameWindow.xaml
    /// </summary>
    public partial class CustomNameWindow : Window
    {
        /// <summary>
        /// Filled by colorGalleryIcon_SelectedColorChanged. It is kept apart from FinalResult,
        /// because SaveButton_Click does not set the panel's Background, so a caller reads the
        /// colour from here.
        /// </summary>
        public Color IconColor = new Color();
        /// <summary>
        /// The reset comes before the colour handler on purpose: the reset sets the gallery to
        /// black, and the handler then copies that black into IconColor, so IconColor holds a real
        /// colour as soon as the dialog exists.
        /// </summary>
        public CustomNameWindow()
        {
            InitializeComponent();
            ///Устанавливаем все поля по умолчанию
            ResetButton_Click(null, null);
            ///Событие устанавливающее выбранный цет
            colorGalleryIcon_SelectedColorChanged(null, null);

        }

        /// <summary>
        ///Инициалзация значений полей в зависимости от значения переменных
        /// </summary>
        public void InitializeValues(StackPanel SP, String name)
        {
            ///Устанавливаем имя
            this.ListName.Text = name;
            // With a null panel only the name is changed, and every other field keeps the defaults
            // set by the constructor.
            if (SP != null)
            {
                // The Background must carry a SolidColorBrush colour, because the colour is read
                // through SolidColorBrush.ColorProperty. Each channel is read separately and
                // rebuilt in the same A, R, G, B order, so the gallery gets the exact saved
                // colour: for example, a background of A=255, R=0, G=128, B=0 selects that same
                // green.
                Brush c = SP.Background;
                // Each read of ColorProperty returns the same colour, so all four bytes come from
                // one colour value.
                byte a = (((Color)c.GetValue(SolidColorBrush.ColorProperty)).A);
                byte g = (((Color)c.GetValue(SolidColorBrush.ColorProperty)).G);
                byte r = (((Color)c.GetValue(SolidColorBrush.ColorProperty)).R);
                byte b = (((Color)c.GetValue(SolidColorBrush.ColorProperty)).B);


                ///Устанавливаем выбранный цвет
                this.colorGalleryIcon.SelectedColor = Color.FromArgb(a, r, g, b);
                ///Пробегаем по тегам из точки и в зависимости от разметки их присваиваем нужному полю
                foreach (Separator entry in SP.Children)
                {
                    // Every child is cast to Separator by the foreach, so the panel must hold only
                    // Separators, as SaveButton_Click produces. A child whose Name matches no text
                    // box is skipped, and a text box with no matching child keeps its current
                    // text.
                    if (entry.Name == this.loop1Norm.Name)
                    {
                        this.loop1Norm.Text = entry.Uid;
                    }
                    else if (entry.Name == this.loop2Norm.Name)
                    {
                        this.loop2Norm.Text = entry.Uid;
                    }
                    else if (entry.Name == this.line3Norm.Name)
                    {
                        this.line3Norm.Text = entry.Uid;
                    }
                    else if (entry.Name == this.line4Norm.Name)
                    {
                        this.line4Norm.Text = entry.Uid;
                    }
                    else if (entry.Name == this.loop1Failure.Name)
                    {
                        this.loop1Failure.Text = entry.Uid;
                    }
                    else if (entry.Name == this.loop2Failure.Name)
                    {
                        this.loop2Failure.Text = entry.Uid;
                    }
                    else if (entry.Name == this.line3Failure.Name)
                    {
                        this.line3Failure.Text = entry.Uid;
                    }
                    else if (entry.Name == this.line4Failure.Name)
                    {
                        this.line4Failure.Text = entry.Uid;
                    }
                    else if (entry.Name == this.outsFailure.Name)
                    {
                        this.outsFailure.Text = entry.Uid;
                    }
                    else if (entry.Name == this.loop1Warning.Name)
                    {
                        this.loop1Warning.Text = entry.Uid;
                    }
                    else if (entry.Name == this.loop2Warning.Name)
                    {
                        this.loop2Warning.Text = entry.Uid;
                    }
                    else if (entry.Name == this.loop1Fire.Name)
                    {
                        this.loop1Fire.Text = entry.Uid;
                    }
                    else if (entry.Name == this.loop2Fire.Name)
                    {
                        this.loop2Fire.Text = entry.Uid;
                    }
                    else if (entry.Name == this.loop1TakeOff.Name)
                    {
                        this.loop1TakeOff.Text = entry.Uid;
                    }
                    else if (entry.Name == this.loop2TakeOff.Name)
                    {
                        this.loop2TakeOff.Text = entry.Uid;
                    }
                    else if (entry.Name == this.loop1Put.Name)
                    {
                        this.loop1Put.Text = entry.Uid;
                    }
                    else if (entry.Name == this.loop2Put.Name)
                    {
                        this.loop2Put.Text = entry.Uid;
                    }
                    else if (entry.Name == this.loop1Alarm.Name)
                    {
                        this.loop1Alarm.Text = entry.Uid;
                    }
                    else if (entry.Name == this.loop2Alarm.Name)
                    {
                        this.loop2Alarm.Text = entry.Uid;
                    }
                    else if (entry.Name == this.loop1Activation.Name)
                    {
                        this.loop1Activation.Text = entry.Uid;
                    }
                    else if (entry.Name == this.loop2Activation.Name)
                    {
                        this.loop2Activation.Text = entry.Uid;
                    }
                    else if (entry.Name == this.line3Activation.Name)
                    {
                        this.line3Activation.Text = entry.Uid;
                    }
                    else if (entry.Name == this.line4Activation.Name)
                    {
                        this.line4Activation.Text = entry.Uid;
                    }
                    else if (entry.Name == this.deviceTamper.Name)
                    {
                        this.deviceTamper.Text = entry.Uid;
                    }
                }
            }


        }

        /// <summary>
        /// Created once with the window and filled only by SaveButton_Click. If the dialog is
        /// cancelled it stays an empty panel with no Uid.
        /// </summary>
        public StackPanel FinalResult = new StackPanel();

        /// <summary>
        /// Closing without setting DialogResult makes ShowDialog return false, which tells the
        /// caller to ignore FinalResult.
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Присваиваем атрибутам точки в соответствии с именем
        /// </summary>
        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            // The panel's Uid holds the table name, and each child Separator stores one caption:
            // Name is the text box's name and Uid is its text. This is the same layout that
            // InitializeValues reads back.
            this.FinalResult.Uid = this.ListName.Text;
            // One new Separator is created for each field. Reusing one instance would fail,
            // because a WPF element can belong to only one parent panel.
            Separator sep = new Separator();
            sep.Name = this.loop1Norm.Name;
            sep.Uid = this.loop1Norm.Text;
            // The 24 fields are added in a fixed order, from loop1Norm through deviceTamper.
            // InitializeValues matches by name, not by position, so the order matters only to code
            // that reads the children by index.
            this.FinalResult.Children.Add(sep);

            sep = new Separator();
            sep.Name = this.loop2Norm.Name;
            sep.Uid = this.loop2Norm.Text;
            this.FinalResult.Children.Add(sep);

            sep = new Separator();
            sep.Name = this.line3Norm.Name;
            sep.Uid = this.line3Norm.Text;
            this.FinalResult.Children.Add(sep);

            sep = new Separator();
            sep.Name = this.line4Norm.Name;
            sep.Uid = this.line4Norm.Text;
            this.FinalResult.Children.Add(sep);

            sep = new Separator();
            sep.Name = this.loop1Failure.Name;
            sep.Uid = this.loop1Failure.Text;
            this.FinalResult.Children.Add(sep);

            sep = new Separator();
            sep.Name = this.loop2Failure.Name;
            sep.Uid = this.loop2Failure.Text;
            this.FinalResult.Children.Add(sep);

            sep = new Separator();
            sep.Name = this.line3Failure.Name;
            sep.Uid = this.line3Failure.Text;
            this.FinalResult.Children.Add(sep);

            sep = new Separator();
            sep.Name = this.line4Failure.Name;
            sep.Uid = this.line4Failure.Text;
            this.FinalResult.Children.Add(sep);

            sep = new Separator();
            sep.Name = this.outsFailure.Name;
            sep.Uid = this.outsFailure.Text;
            this.FinalResult.Children.Add(sep);

            sep = new Separator();
            sep.Name = this.loop1Warning.Name;
            sep.Uid = this.loop1Warning.Text;
            this.FinalResult.Children.Add(sep);

            sep = new Separator();
            sep.Name = this.loop2Warning.Name;
            sep.Uid = this.loop2Warning.Text;
            this.FinalResult.Children.Add(sep);

            sep = new Separator();
            sep.Name = this.loop1Fire.Name;
            sep.Uid = this.loop1Fire.Text;
            this.FinalResult.Children.Add(sep);

            sep = new Separator();
            sep.Name = this.loop2Fire.Name;
            sep.Uid = this.loop2Fire.Text;
            this.FinalResult.Children.Add(sep);

            sep = new Separator();
            sep.Name = this.loop1TakeOff.Name;
            sep.Uid = this.loop1TakeOff.Text;
            this.FinalResult.Children.Add(sep);

            sep = new Separator();
            sep.Name = this.loop2TakeOff.Name;
            sep.Uid = this.loop2TakeOff.Text;
            this.FinalResult.Children.Add(sep);

            sep = new Separator();
            sep.Name = this.loop1Put.Name;
            sep.Uid = this.loop1Put.Text;
            this.FinalResult.Children.Add(sep);

            sep = new Separator();
            sep.Name = this.loop2Put.Name;
            sep.Uid = this.loop2Put.Text;
            this.FinalResult.Children.Add(sep);

            sep = new Separator();
            sep.Name = this.loop1Alarm.Name;
            sep.Uid = this.loop1Alarm.Text;
            this.FinalResult.Children.Add(sep);

            sep = new Separator();
            sep.Name = this.loop2Alarm.Name;
            sep.Uid = this.loop2Alarm.Text;
            this.FinalResult.Children.Add(sep);

            sep = new Separator();
            sep.Name = this.loop1Activation.Name;
            sep.Uid = this.loop1Activation.Text;
            this.FinalResult.Children.Add(sep);

            sep = new Separator();
            sep.Name = this.loop2Activation.Name;
            sep.Uid = this.loop2Activation.Text;
            this.FinalResult.Children.Add(sep);

            sep = new Separator();
            sep.Name = this.line3Activation.Name;
            sep.Uid = this.line3Activation.Text;
            this.FinalResult.Children.Add(sep);

            sep = new Separator();
            sep.Name = this.line4Activation.Name;
            sep.Uid = this.line4Activation.Text;
            this.FinalResult.Children.Add(sep);

            sep = new Separator();
            sep.Name = this.deviceTamper.Name;
            sep.Uid = this.deviceTamper.Text;
            this.FinalResult.Children.Add(sep);

            // When the dialog was opened with ShowDialog, setting DialogResult closes it and
            // returns true to the caller, which can then read FinalResult and IconColor.
            this.DialogResult = true;

        }


        /// <summary>
        /// присвивание значений полям по умолчанию
        /// </summary>
        private void ResetButton_Click(object sender, RoutedEventArgs e)
        {
            // These defaults are used both at construction and by the Reset button. From the
            // button they discard every edit, including the table name and the colour.
            this.loop1Norm.Text = "HOPMA";
            this.loop2Norm.Text = "HOPMA";
            this.line3Norm.Text = "HOPMA";
            this.line4Norm.Text = "HOPMA";
            this.loop1Failure.Text = "HEИCПPABH.";
            this.loop2Failure.Text = "HEИCПPABH.";
            this.line3Failure.Text = "HEИCПPABH.";
            this.line4Failure.Text = "HEИCПPABH.";
            this.outsFailure.Text = "HEИCПPABH.";
            this.loop1Warning.Text = "BHИMAHИE";
            this.loop2Warning.Text = "BHИMAHИE";
            this.loop1Fire.Text = "ПOЖAP";
            this.loop2Fire.Text = "ПOЖAP";
            this.loop1TakeOff.Text = "БЛOKИPOBKA";
            this.loop2TakeOff.Text = "БЛOKИPOBKA";
            this.loop1Put.Text = "BKЛЮЧEHИE";
            this.loop2Put.Text = "BKЛЮЧEHИE";
            this.loop1Alarm.Text = "OTKЛЮЧЁH";
            this.loop2Alarm.Text = "OTKЛЮЧЁH";
            this.loop1Activation.Text = "CPAБOTAЛ";
            this.loop2Activation.Text = "CPAБOTAЛ";
            // The line3 and line4 activation captions use a different word form from the loop
            // captions, so each field has its own default and they are not shared.
            this.line3Activation.Text = "CPAБOTAЛА";
            this.line4Activation.Text = "CPAБOTAЛА";
            this.deviceTamper.Text = "BCKPЫTИE";
            this.ListName.Text = "Taблицa";
            // Black is the default icon colour. The constructor then copies it into IconColor by
            // calling the change handler directly.
            this.colorGalleryIcon.SelectedColor = Brushes.Black.Color;
        }


        /// <summary>
        /// присвоение значений из компонента выбора цвета 
        /// </summary>
        private void colorGalleryIcon_SelectedColorChanged(object sender, RoutedEventArgs e)
        {
            // SelectedColor is nullable, and Value reads the colour inside it. The constructor
            // calls this handler with null arguments, so it must not use its sender or event
            // arguments.
            this.IconColor = colorGalleryIcon.SelectedColor.Value;
        }

        
    }



}
