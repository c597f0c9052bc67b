  /*
   * Builds a canvas diagram from an imported XML settings file: section pults become outlines,
   * their devices become boxes inside them, and each device's IO items become bars or icons.
   * ImportFileButton_Click loads the file and resets the editor. It then has XMLFileLoader fill
   * CSPults, EventTable and CustomEventTables, parses the column dividers into SectionDividers,
   * and hands a progress worker and the template name to MainStructute. NewPult draws one section
   * and calls NewDevice for each device, and NewDevice calls NewIO for each IO item; each returns
   * the next x or y, so the following shape continues from it. Canvas y grows downward, so shapes
   * stack upward from a base line at 1080 minus two section heights. DeviderState, shared by
   * NewPult and NewDevice, records the highest column already begun in the current section.
   */
  using Xceed.Wpf.Toolkit.Core;
  using Xceed.Wpf.Toolkit.Primitives;
  using System.Collections;
  using System.Collections.Generic;
  using System.IO;
  using Microsoft.Win32;
  using Path = System.Windows.Shapes.Path;
  using System.Xml;
  using System.Linq;
  using System;
  using System.ComponentModel;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Documents;
  using System.Windows.Media;
  using System.Windows.Shapes;

  namespace VisualEditor
  {
    /// <summary>
    /// Mainwindow of Visual Editor
    /// </summary>
    public partial class MainWindow : MahApps.Metro.Controls.MetroWindow, Fluent.IRibbonWindow
    {
      /// <summary>
      /// Type of equipment used
      /// </summary>
      public struct SectionPult
      {
        public byte Addr;
        /// <summary>
        /// Device values read from the section's device nodes, in file order, boxed because the
        /// list is an ArrayList.
        /// </summary>
        public ArrayList Devices;
        public string Name;
      }

      /// <summary>
      /// One device read from a section's device node. Addr comes from its address attribute, and
      /// Table comes from the eventTable setting, with "0" turned into an empty string. IONames has
      /// four fixed slots for loop1Name, loop2Name, line3Name and line4Name; a slot whose setting
      /// is absent stays null.
      /// </summary>
      public struct Device
      {
        public byte Addr;
        public string[] IONames;
        public string Name;
        public string Table;
      }

      /// <summary>
      /// Method of adding new pult outline to the canvas
      /// </summary>
      /// <param name="x">current x position</param>
      /// <param name="rect">outline that represents pult</param>
      /// <param name="Device_List">list of PP assigned to pult</param>
      /// <param name="IOsLists">list of IO values assigned to PPs</param>
      /// <param name="SectionHeight">current height of section</param>
      /// <param name="SectionWidth">width of section</param>
      /// <param name="Template">template</param>
      /// <returns>new x position</returns>
      private double NewPult(double x, Rectangle rect, ArrayList Device_List, ArrayList IOsLists, int SectionHeight, int SectionWidth, string Template)
      {
        // -1 means no column of this section has been begun yet, so the first device NewDevice
        // finds past a divider restarts y at the column base.
        DeviderState = -1;//State of row devider

        // Base line of the section: with SectionHeight 20 this is 1040, and the outline is drawn
        // upward from it.
        double y = 1080-(SectionHeight*2);//calculating start y position

        int height = (int) (SectionHeight *1.5);//calculating height of pult

        int finalHeight = 1;//final height of the pult, used to place the section address

        byte columnCount = 1;//amount of columns in the pult

        int currentDevider = 0;
        byte CurrentPPCount = SectionDividers[currentDevider];

        // Counts columns by walking the dividers: each device whose address reaches the current
        // divider opens one more column and moves on to the next divider. The check runs once per
        // device, so with dividers {10,20,128} the addresses 3, 12, 25 give three columns, while
        // 3, 25 give only two.
        foreach (Rectangle pp in Device_List)
        {
          if (Prop.GetPPAdr(pp) >= CurrentPPCount)
          {
            if (currentDevider + 1 < SectionDividers.Length)
            {
              currentDevider++;
              CurrentPPCount = SectionDividers[currentDevider];
              columnCount++;
            }
            else
            {
              // Past the last divider there is no further boundary, so one more column is counted
              // and the scan stops.
              columnCount++;
              break;
            }
          }
        }

        // A value above 1 replaces the divider-based column count with that number; a null value
        // compares as false and keeps the count.
        if (CrazyDeviderUpDown.Value > 1)
        {
          columnCount = (byte)CrazyDeviderUpDown.Value.Value;
        }

        // The divider walk restarts because the height pass below walks the same addresses again.
        currentDevider = 0;
        CurrentPPCount = SectionDividers[currentDevider];

        if (Template == "Iconic" || Template == "Multi")
        {
        
          // One row total per divider group. The extra slot keeps the index in range, because
          // deviderNumber rises at most once per divider, including the final crossing past the
          // last one.
          int[] iconicHeights = new int[SectionDividers.Length + 1];
          for (int i = 0; i < iconicHeights.Length; i++)
          {
            iconicHeights[i] = 0;
          }
          int ioNumber = 0;
          int deviderNumber = 0;
          // skip lets deviderNumber rise only once for each divider crossed. It is re-armed only
          // when a further divider exists, so all devices past the last divider count into the
          // last group.
          bool skip = true;

          //Process of calculating pult height by amount of IO(4 per row as in real equipment)
          foreach (Rectangle pp in Device_List)
          {
            if (Prop.GetPPAdr(pp) >= CurrentPPCount)
            {
              if (skip)
              {
                deviderNumber++;
                skip = false;
              }
              if (currentDevider + 1 < SectionDividers.Length)
              {
                currentDevider++;
                CurrentPPCount = SectionDividers[currentDevider];
                skip = true;
              }
            }
            // IOsLists must run parallel to Device_List: entry n holds the IO elements of the nth
            // device.
            List<FrameworkElement> IOs = ((ArrayList) IOsLists[ioNumber]).Cast<FrameworkElement>().ToList();

            int localIOCount = IOs.Count;

            // Four IO items share a row, so each full four beyond the first four adds a row. With
            // 9 IO items the loop runs twice (9 to 5 to 1), and the two rows added after it make 4
            // rows for this device.
            while (localIOCount > 4)
            {
              localIOCount = localIOCount - 4;


              iconicHeights[deviderNumber]++;
            }
            iconicHeights[deviderNumber] += 2;

            ioNumber++;
          }
          int maxRows = 0;
          foreach (int j in iconicHeights)
          {
            if(j>maxRows)
              maxRows = j;
          }

          // finalHeight only places the section address above the devices: with maxRows 4 and
          // SectionHeight 20 it is 120, while the outline itself stays 1.5 sections tall. With
          // CrazyDeviderUpDown at N, the rows are spread over N columns, so ceil(maxRows/N)+5 rows
          // are used instead.
          finalHeight = (maxRows + 2) * SectionHeight;
          if (CrazyDeviderUpDown.Value > 1)
          {
            double deviderTestHeight = maxRows;
            finalHeight = ((int)Math.Ceiling(deviderTestHeight / CrazyDeviderUpDown.Value.Value) + 5) * SectionHeight;
          }

          // Here the outline is only the 1.5-section band ending at the base line; device boxes
          // start at its top edge.
          rect.SetValue(Canvas.TopProperty, y - height);
          rect.Height = height;
        }
        else
        {
          int[] regularHeights = new int[SectionDividers.Length + 1];
          for (int i = 0; i < regularHeights.Length; i++)
          {
            regularHeights[i] = 0;
          }
          int ioNumber = 0;
          int deviderNumber = 0;
          bool skip = true;

          //Process of calculating pult height by amount of IO(1 per row as in real equipment)
          foreach (Rectangle pp in Device_List)
          {
            if (Prop.GetPPAdr(pp) >= CurrentPPCount)
            {
              if (skip)
              {
                deviderNumber++;
                skip = false;
              }
              if (currentDevider + 1 < SectionDividers.Length)
              {
                currentDevider++;
                CurrentPPCount = SectionDividers[currentDevider];
                skip = true;
              }
            }

            // Every IO item takes a row and each device one more for its name, so a device with 3
            // IO items adds 4 rows to its group.
            foreach (FrameworkElement io in (ArrayList)IOsLists[ioNumber])
            {
              regularHeights[deviderNumber]++;
            }

            regularHeights[deviderNumber]++;

            ioNumber++;
          }
          int maxRows = 0;
          foreach (int j in regularHeights)
          {
            if (j > maxRows)
              maxRows = j;
          }

          if (CrazyDeviderUpDown.Value > 1)
          {
          
            // Rows are spread over N columns: maxRows 7 with N 2 gives ceil(3.5)+5 = 9 rows, so
            // with SectionHeight 20 the height becomes 30 + 180 = 210.
            double deviderTestHeight = maxRows;
            double newValue = Math.Ceiling(deviderTestHeight / CrazyDeviderUpDown.Value.Value)+5;
            height = height + (int)(SectionHeight * newValue);
            // finalHeight holds the outline height plus a small margin; the address label is placed
            // just above it.
            finalHeight = height + 3;
          }
          else
          {
            // Adds maxRows plus five rows to the 1.5-section header: SectionHeight 20 and maxRows
            // 7 give 30 + 240 = 270, and finalHeight 273.
            height = height + (SectionHeight * (maxRows + 5));
            finalHeight = height + 3;
          }

          // The outline is made two units taller than height and raised by the same two, so its
          // bottom stays on the base line.
          rect.SetValue(Canvas.TopProperty, y - height - 2);
          rect.Height = height + 2;
        }
        rect.SetValue(Canvas.LeftProperty, x);
        rect.Width = SectionWidth * columnCount;//outline width by amount of columns

        if (Template == "Iconic" || Template == "Multi")
        {
          rect.Style = Tools.DrawTool.CalculateShapeStyle(TemplateCS_Brush, Brushes.Black, 1);
        }
        else {rect.Style = Tools.DrawTool.CalculateShapeStyle(TemplateCS_Brush, Brushes.Black, 1); }//Applying style

        rect.Tag = ShapesExtension.ShapeTag.None;//unsetting tags used by transformation tool
        rect.Cursor = canvas.Cursor;
      
        // Each element takes the next value of selectedTool.UidCounter, so Uids differ by number
        // and carry a prefix for the element kind.
        rect.Uid = "Rect" + selectedTool.UidCounter++;//setting Uid
        rect.Opacity = 0.5;

        MakeItemsForElementsPanel(rect);//Adding or updating elements in list of shapes
      
        canvas.Children.Add(rect);//adding to canvas

        y = y - SectionHeight/2;//additional offset for title

        #region Section Name

        if (Prop.GetID(rect)!="" && Prop.GetID(rect) !=null)//processing section name
        {
          
          Label textElement = new Label();//making a label
          // Font size is the smaller of a width bound and SectionHeight-4. CSTextLength is the
          // longest section name in the file, so all section names get the same size. With
          // SectionWidth 100 and CSTextLength 20 the width bound is 7 and the height bound with
          // SectionHeight 20 is 16, so 7 is used.
          int widthValue = (int)((SectionWidth*1.42) / CSTextLength);//calculating label width, minimum value
          int heightValue = SectionHeight - 4;
          int sizeToUse = heightValue;//calculating label height, minimum value

          if (widthValue < heightValue)
          {sizeToUse = widthValue;}//use the smallest value
          if (Template == "Iconic" || Template == "Multi")
          {
            // Iconic and Multi double the size less one, still capped at the height bound, so 7
            // becomes 13.
            sizeToUse = sizeToUse*2-1;
            if(sizeToUse>heightValue)
              sizeToUse = heightValue;
            textElement.FontFamily=new FontFamily("Calibri");
          
         
          }
          else
          {
            textElement.FontFamily=new FontFamily("Courier New");
          }
          textElement.FontSize = sizeToUse;//setting label height
          textElement.FontWeight = FontWeights.Bold;
          textElement.FontStyle = FontStyles.Normal;
          textElement.Padding = new Thickness(0);
        
          var textBlock = new TextBlock();
          textBlock.TextWrapping = TextWrapping.Wrap;
          textBlock.Text = Prop.GetID(rect);
          textElement.Content = textBlock;
          textElement.Tag = ShapesExtension.ShapeTag.None;
          textElement.Style = Tools.DrawTool.CalculateControlStyle(Brushes.Black);
          textElement.Width = SectionWidth-6;//label width and height
          textElement.Height = SectionHeight;
          // The name label sits just above y, which is now half a section above the base line, so
          // it overlaps the header band.
          double elementY = y-textElement.Height;
          double elementX = x + 3;
          if (Template == "Iconic" || Template == "Multi")
          {
            textElement.Height = SectionHeight * 1.5;
            elementX = x + 2;
            textElement.Width = SectionWidth - 4;
          }
          textElement.SetValue(Canvas.TopProperty, elementY);
          textElement.SetValue(Canvas.LeftProperty, elementX);
          textElement.Cursor = canvas.Cursor;
        
          textElement.Uid = "Text" + selectedTool.UidCounter++;//setting Uid

          canvas.Children.Add(textElement);//adding to canvas

        }
      
        #endregion


        #region Section Address

        if (Prop.GetID(rect) != null)//processing section number
        {
          string secAdr = "";
          // Only digits and punctuation of the ID are kept, so "Section 1.2" yields "1.2"; an ID
          // with neither produces no address label.
          foreach (var c in Prop.GetID(rect).ToCharArray())
          {
            if (char.IsDigit(c) || char.IsPunctuation(c))
            {
              secAdr += c.ToString();
            }
          }
          if (secAdr != "")
          {
            Label textElement = new Label();//making label
            if (Template == "Iconic" || Template == "Multi")
            {
              textElement.FontFamily = new FontFamily("Calibri");

            }
            else
            {
              textElement.FontFamily = new FontFamily("Courier New");
            }


            // Font size and label height both follow the section width: SectionWidth 100 gives 66.
            textElement.FontSize = (int)(SectionWidth / 1.5);//setting size
            textElement.FontWeight = FontWeights.Bold;
            textElement.FontStyle = FontStyles.Normal;
            textElement.HorizontalContentAlignment = HorizontalAlignment.Center;
          
            var textBlock = new TextBlock();
            textBlock.TextWrapping = TextWrapping.Wrap;
            textBlock.Text = secAdr;
            textElement.Content = textBlock;
            textElement.Tag = ShapesExtension.ShapeTag.None;
            textElement.Padding = new Thickness(0);
            textElement.Style = Tools.DrawTool.CalculateControlStyle(Brushes.Black);
            textElement.Width = SectionWidth;
            textElement.Height = textElement.FontSize;


            // Placed above the tallest column, using finalHeight from the height pass.
            double elementY =y - finalHeight - textElement.Height;
          
            textElement.SetValue(Canvas.TopProperty, elementY);
            // Centers the label over the whole outline: with three columns of width 100 it starts
            // at x+100, so its middle lands at x+150, the middle of the 300-wide outline.
            // SectionWidth/2 is integer division.
            textElement.SetValue(Canvas.LeftProperty, x+(SectionWidth/2*(columnCount-1)));
            textElement.Cursor = canvas.Cursor;
          
            textElement.Uid = "Text" + selectedTool.UidCounter++;//setting Uid

            canvas.Children.Add(textElement);//Adding to canvas
          }

        }
        #endregion
      
        sectioncounter++;
        y = y - SectionHeight;//preparing offset for adding child elements

        // Device_List and IOsLists are indexed together, so they must share order and hold at
        // least as many IO lists as devices. Each NewDevice call returns the y for the next
        // device.
        int DevInSCount = 0;
        foreach (Rectangle rec in Device_List)//adding child elements
        {
          y = NewDevice(x, y, rec, (ArrayList)IOsLists[DevInSCount], SectionHeight, SectionWidth, Template);
          DevInSCount++;
        }
        // Reset again so the next section's columns start from scratch.
        DeviderState = -1;

      
        return x + SectionWidth*columnCount;//final x offset for next element
      }

      /// <summary>
      /// Splits the ID on '_' and returns field 1 to 4 for "CC", "CS", "PP" and "IO", so
      /// "A_1_2_3_4" with "PP" gives "3". Any other selector returns "XX", and an ID with too few
      /// fields throws IndexOutOfRangeException.
      /// </summary>
      public string XXMaker(string ID, string selector)
      {//extracts a specific value from theID
        string[] idList = ID.Split('_');
        string result = "XX";
        switch (selector)
        {
          case "CC":
            result = idList[1];
            break;
          case "CS":
            result = idList[2];
            break;
          case "PP":
            result = idList[3];
            break;
          case "IO":
            result = idList[4];
            break;
          default:
            break;

        }
        return result;
      }
      /// <summary>
      /// Method of adding new device outline to the canvas
      /// </summary>
      /// <param name="x">current x position</param>
      /// <param name="y">current y position</param>
      /// <param name="rect">outline that represents device</param>
      /// <param name="IO_List">list of IO assigned to PP</param>
      /// <param name="SectionHeight">current height of section</param>
      /// <param name="SectionWidth">width of section</param>
      /// <param name="Template">template</param>
      /// <returns>new y position</returns>
      private double NewDevice(double x, double y, Rectangle rect, ArrayList IO_List, int SectionHeight, int SectionWidth, string Template)
      {
        // i ends as the device's column inside the section, the number of dividers its address has
        // passed, but the walk may go only one column beyond DeviderState.
        int i = 0;
        byte divider = SectionDividers[i];

      
      

        byte addr = MainWindow.Prop.GetPPAdr(rect);

        // Trace with dividers {10,128} after the reset to -1. Address 5 stays in column 0. Address
        // 12 moves i to 1, breaks because DeviderState is below 1, and starts column 1. A later
        // address 13 goes into column 1 with no restart, since DeviderState is already 1.
        while (addr >= divider && i + 1 < SectionDividers.Length)//Moving to a new column if needed
        {
          i++;
          if (DeviderState < i)
          { break; }
          divider = SectionDividers[i];
        }
    
        // Starting a new column puts y back at the value NewPult uses before its first device:
        // base line minus half a section minus one section.
        if (addr >= divider && DeviderState != i)
        {
          y = 1080 - (SectionHeight * 2);//setting y position as the botton of columns
          y = y - (SectionHeight / 2);//column section in each template has additional heights
          y = y - SectionHeight;
          DeviderState = i;
        }
        x = x + (SectionWidth*i);
      
        // Regular layout: one row per IO item plus one for the name, so 3 IO items with
        // SectionHeight 20 give 80.
        int height = (IO_List.Count + 1)*SectionHeight;
        int iconicHeight = 2;
        // Iconic rows: two, plus one for each full four IO items beyond the first four, matching
        // the count NewPult used.
        if (Template == "Iconic")
        {
          int localIOCount = IO_List.Count;

          while (localIOCount > 4)
          {
            localIOCount = localIOCount - 4;

            iconicHeight++;
          }

          height = (SectionHeight*iconicHeight);
        }
        if (Template == "Multi")
        {
          // Multi boxes are always 1.5 sections tall, whatever the IO count.
          height = (int) (SectionHeight * 1.5);
        }

        if (CrazyDeviderUpDown.Value>1)
        {
          // The column inside the row comes from the address modulo N, with 0 mapped to N, so with
          // N 3 the addresses 4, 5, 6 go to columns 1, 2, 3.
          int column = addr % CrazyDeviderUpDown.Value.Value;
          // Unless the device is in column 1 or y is still at the column start, y moves down by
          // this device's height. It then sits level with the previous device when their heights
          // match, instead of above it.
          if (column != 1 && 1080 - (SectionHeight * 2) - (SectionHeight / 2) - SectionHeight != y)
          {
            y += height;
          }

          if (column == 0)
          { column = CrazyDeviderUpDown.Value.Value; }

          x = x + (SectionWidth * (column - 1));
           
        }
      


        if (Template == "Iconic" || Template == "Multi")
        {
          rect.Style = Tools.DrawTool.CalculateShapeStyle(TemplatePP_Brush, Brushes.Black, 1);
          rect.SetValue(Canvas.TopProperty, y - height);
          rect.SetValue(Canvas.LeftProperty, x);
          rect.Width = SectionWidth;
          rect.Height = height;

        }
        else
        {
          // Regular boxes are inset 2 units on each side and made one unit shorter; Iconic and
          // Multi boxes take the full column width.
          rect.Style = Tools.DrawTool.CalculateShapeStyle(TemplatePP_Brush, Brushes.Black, 1);
          rect.SetValue(Canvas.TopProperty, y - height);
          rect.SetValue(Canvas.LeftProperty, x+2);
          rect.Width = SectionWidth-4;
          rect.Height = height-1;
        }
      
        rect.Tag = ShapesExtension.ShapeTag.None;

        rect.Cursor = canvas.Cursor;
      

        rect.Uid = "Rect" + selectedTool.UidCounter++;//setting Uid;
        rect.Opacity = 0.5;
        MakeItemsForElementsPanel(rect);//updating list of shapes

        canvas.Children.Add(rect);//adding to canvas
        if (Prop.GetID(rect) != "" && Prop.GetID(rect) != null)//beginning section name processing
        {
          Label textElement = new Label();//making a label
          // Same smaller-of-two rule as the section name, using PPTextLength (the longest device
          // name) and 6 units less width. The int cast gives 0 when that name is long enough.
          double widthValue =(int)(((SectionWidth-6) * 1.42) / PPTextLength);//label width calculation
          double heightValue = SectionHeight - 4;
          double sizeToUse = heightValue;//label height calculation

          if (widthValue < heightValue)
          {sizeToUse = widthValue;}//use the smallest value
          if (Template == "Iconic" || Template == "Multi")
          {
            sizeToUse = sizeToUse * 2-1;
            if (sizeToUse > heightValue)
              sizeToUse = heightValue;
            textElement.FontFamily = new FontFamily("Calibri");



          }
          else
          {
            textElement.FontFamily = new FontFamily("Courier New");
          }
          // WPF does not accept a font size of 0, so no label is made then.
          if (sizeToUse!=0)
          {
            textElement.FontSize = sizeToUse;//setting label height
            textElement.FontWeight = FontWeights.Bold;
            textElement.FontStyle = FontStyles.Normal;

            var textBlock = new TextBlock();
            textBlock.TextWrapping = TextWrapping.Wrap;
            textBlock.Text = Prop.GetID(rect);
            textElement.Padding = new  Thickness(0);
            textElement.Content = textBlock;
            textElement.Tag = ShapesExtension.ShapeTag.None;
            textElement.Style = Tools.DrawTool.CalculateControlStyle(Brushes.Black);
          
            // Regular labels start 1.5 below the box top; Iconic and Multi labels start at the top
            // edge.
            double elementY = y - height + 1.5;
            double elementX = x + 6;

            textElement.Width = SectionWidth - 9;
            textElement.Height = SectionHeight;

            if (Template == "Iconic" || Template == "Multi")
            {
              elementY = y - height;
              elementX = x + 2;
              textElement.Width = SectionWidth - 4;
            }

            textElement.SetValue(Canvas.TopProperty, elementY);
            textElement.SetValue(Canvas.LeftProperty, elementX);

            textElement.Cursor = canvas.Cursor;
          
            textElement.Uid = "Text" + selectedTool.UidCounter++;//setting Uid

            canvas.Children.Add(textElement);//adding to canvas
          }
        
        }
      
        devicecounter++;

        int IOInPPCount = 0;
        double tempX = x;
        if (Template == "Iconic" || Template == "Multi")
        {
          // Moves y to the bottom of the first icon row, two sections below the box top, leaving
          // the name row above it.
          y = y-height +(SectionHeight*2);//setting offset for adding first element
        }
        else
        {
          // Regular IO bars stack upward from the box bottom, so the list is reversed to put the
          // first item at the top under the name. ArrayList.Reverse works in place, so the
          // caller's list stays reversed.
          IO_List.Reverse();//reversing list, to make the adding process easier
        }
        foreach (FrameworkElement ele in IO_List)//displaying IO one node at a time
        {
          if (Template == "Iconic" || Template == "Multi")
          {
            // After four icons, the next row starts one section lower, back at the left edge.
            if (IOInPPCount == 4)
            {
              IOInPPCount = 0;

              y = y + (SectionHeight);

              x = tempX;
            }

          }
          // Multi draws no IO shapes and never counts them, so it never wraps to a new row; only x
          // advances.
          if(Template!="Multi")
          {
            y = NewIO(x, y, ele, SectionHeight, SectionWidth, Template);    //calling parser method for devices

            IOInPPCount++;
          }

          if (Template == "Iconic" || Template == "Multi")
          {

            // The icon step equals NewIO's icon size, the smaller of SectionHeight and a quarter
            // of the width, so four icons fill the column.
            int iconSize = SectionHeight;

            if (SectionHeight > SectionWidth / 4)
            { iconSize = SectionWidth / 4; }

            x = x + iconSize;

          }


        }

        // These steps bring y to the box top, where the next device stacks. Iconic with 4 icons: y
        // equals the entry y here, the step below subtracts one section, and the Iconic line adds
        // two and subtracts three, ending two sections up, the box height. Each extra row
        // subtracts two sections here and is given back by the larger height.
        if (Template == "Iconic" || Template == "Multi")
        {
          iconicHeight = iconicHeight - 2;
          while (iconicHeight > 0)
          {
          
            y = y - SectionHeight;
            iconicHeight--;
            if (iconicHeight >= 0)
            {y = y - SectionHeight;}
          }


        }
        // Regular: after n bars of SectionHeight, y is n sections above the entry y, and this step
        // makes it n+1, the box height.
        y = y - SectionHeight;
      
        // Multi: y is half a section below the entry y after the offset above, so the two steps
        // end 1.5 sections up, its height.
        if (Template == "Multi")
        { y = y - SectionHeight; }

        if (Template == "Iconic") { y = y + height - SectionHeight * 2;y= y - SectionHeight; }

        return y;//last possible y offset, for making next device/pult/or next row
      }
      /// <summary>
      /// Method of adding new IO to the canvas
      /// </summary>
      /// <param name="x">current x position</param>
      /// <param name="y">current y position</param>
      /// <param name="ele">element of particular kind storing IO values</param>
      /// <param name="SectionHeight">current height of canvas</param>
      /// <param name="SectionWidth">width of canvas</param>
      /// <param name="Template">used template</param>
      /// <returns>new y position</returns>
      private double NewIO(double x, double y, FrameworkElement ele, int SectionHeight, int SectionWidth, string Template)
      {
      
        // Size starts at SectionHeight; icons and circles cap it at a quarter of SectionWidth so
        // four fit in a column.
        int size = SectionHeight;//minimum width of outline
      
        if (ele is Rectangle)
        {
      
          Rectangle rect = ele as Rectangle;
          // Iconic squares sit with their bottom one unit above y. Other templates draw a bar
          // across the column, inset by 4 units, whose top is size+2 above y.
          if (Template == "Iconic")  //slightly changing sizes depending on template
          {
            if (size > SectionWidth/4)
            { size = SectionWidth / 4; }
            rect.SetValue(Canvas.TopProperty, y - size + 1);
            rect.SetValue(Canvas.LeftProperty, x);
            rect.Width = size-2;
            rect.Height = size-2;
          }
          else
          {
            rect.SetValue(Canvas.TopProperty, y - size-2);
            rect.SetValue(Canvas.LeftProperty, x+4);
            rect.Width = SectionWidth-8;
            rect.Height = size-1;
          }

          rect.Tag = ShapesExtension.ShapeTag.None;
          rect.Style = Tools.DrawTool.CalculateShapeStyle(TemplateIO_Brush, Brushes.Black, 1);
          rect.Cursor = canvas.Cursor;
         
          rect.Uid = "Rect" + selectedTool.UidCounter++;
          rect.Opacity = 0.5;
          MakeItemsForElementsPanel(rect);
          canvas.Children.Add(rect);
        }
        else
        {
          // Every element that is not a Rectangle is used as an Ellipse, and the cast result is
          // used without a check, so it must be an Ellipse here.
          Ellipse circle = ele as Ellipse;

          circle.Tag = ShapesExtension.ShapeTag.None;
     

          circle.Uid = "Ellipse" + selectedTool.UidCounter++;
          circle.Style = Tools.DrawTool.CalculateShapeStyle(TemplateIO_Brush, Brushes.Black, 1);
          // Circles use the icon size in every template.
          if (size > SectionWidth/4)
          { size = SectionWidth/4; }
          circle.SetValue(Canvas.TopProperty, y - size + 1);
          circle.SetValue(Canvas.LeftProperty, x);
          circle.Width = size-2;
          circle.Height = size-2;
          circle.Cursor = canvas.Cursor;
          circle.Opacity = 0.5;
          MakeItemsForElementsPanel(circle);
          canvas.Children.Add(circle);
        }
      
        // Iconic shows no IO names. Other templates use the smaller-of-two rule with IOTextLength:
        // SectionWidth 100 and IOTextLength 10 give (94*1.42)/10, cut to 13, against a height
        // bound of 16.
        if (Template == "Iconic") { }
        else
          if (Prop.GetID(ele)!="" && Prop.GetID(ele)!=null)//Beginning of IO name processing
        {
          Label textElement = new Label();

          textElement.FontFamily = new FontFamily("Courier New"); 
          textElement.Padding = new Thickness(0);
          int widthValue = (int)(((SectionWidth - 6) * 1.42) / IOTextLength);//calculating label width, minimum value
          int heightValue = SectionHeight - 4;
          int sizeToUse = heightValue;//calculating label height, minimum value

          if (widthValue < heightValue)
          { sizeToUse = widthValue; }//use the smallest value
          else { sizeToUse = heightValue; }
          // A zero size skips the label, as for device names.
          if (sizeToUse != 0)
          {
            textElement.FontSize = sizeToUse;//setting label height
            textElement.FontWeight = FontWeights.Bold;
            textElement.FontStyle = FontStyles.Normal;

            var textBlock = new TextBlock();
            textBlock.TextWrapping = TextWrapping.Wrap;
            textBlock.Text = Prop.GetID(ele);
            textElement.Content = textBlock;
            textElement.Tag = ShapesExtension.ShapeTag.None;
            textElement.Style = Tools.DrawTool.CalculateControlStyle(Brushes.Black);
            double elementY = y - size;
            double elementX = x + 6;
            textElement.SetValue(Canvas.TopProperty, elementY);
            textElement.SetValue(Canvas.LeftProperty, elementX);
            textElement.Width = SectionWidth - 9;
            textElement.Height = SectionHeight;

            textElement.Cursor = canvas.Cursor;
          
            textElement.Uid = "Text" + selectedTool.UidCounter++;

            canvas.Children.Add(textElement);
          }
        
        }
        IOcounter++;
        // Iconic keeps y, since NewDevice moves between icon rows. Other templates return y one
        // size higher, so the next bar stacks above.
        if (Template == "Iconic") { }
        else y = y - size;
        return y;
      }
      /// <summary>
      /// Types of svg text elements, and their defaults
      /// </summary>
      /// <param name="px">Text size</param>
      /// <param name="center">True if centering is needed</param>
      private void TextDefaults(int px, bool center)//textelements are almost always in pair, first one is 'normal', second one is 'bold'
      {
        // Appends SVG text attributes to Result, so Result must already be inside a start tag. The
        // text closes that tag, opens a tspan and stops inside the tspan's start tag, leaving the
        // rest of that tag and the closings to the caller. center sets text-align:center on the
        // outer style and adds text-anchor:middle to the tspan; the outer text-anchor stays start.
        string anchor = "start";
        string alignment = "";
        if (center)
        {
          anchor = "center";
          alignment = "text-anchor:middle;text-align:center;";
        }
        Result += "style=\"font-size:" + px + "px; font-style:normal; font-variant:normal; font-weight:normal; font-stretch:normal; text-indent:0; text-align:" + anchor + "; ";
        Result += "text-decoration:none; line-height:125%; letter-spacing:0px; word-spacing:0px; text-transform:none; direction:ltr; block-progression:tb; writing-mode:lr-tb; ";
        Result += "text-anchor:start; baseline-shift:baseline; color:#000000; fill:#000000; fill-opacity:1; fill-rule:nonzero; stroke:none; stroke-width:1px; marker:none; ";
        Result += "visibility:visible; display:inline; overflow:visible; enable-background:accumulate; font-family:Segoe UI; -inkscape-font-specification:Segoe UI\" ";
        Result += "xml:space=\"preserve\"><tspan style=\"font-style:normal; font-variant:normal; font-weight:bold; font-stretch:normal;" + alignment + " font-family:Courier New; ";
        Result += "-inkscape-font-specification:Courier New Bold\" ";




      }
      /*Main window method*/
      /// <summary>
      /// Selecting import file
      /// </summary>
      /// <param name="sender">Calling button</param>
      /// <param name="e">Routed event arguments</param>
      private void ImportFileButton_Click(object sender, RoutedEventArgs e)
      {
        var openDialog = new OpenFileDialog();
        openDialog.Filter = "XML files (*.xml)|*.xml|All files (*.*)|*.*";
        openDialog.Title = "Выберите файл с настройками Мастер-Ц+ М7";

        if (openDialog.ShowDialog() == true)//closing all elements not needed in the next import
        {
          XmlDocument xmlDoc = new XmlDocument();
          // With no resolver, external DTDs and entities in the file are not fetched while
          // loading. The file is read before anything is cleared, so a file that is not XML
          // leaves the current screen as it was.
          xmlDoc.XmlResolver = null;
          try { xmlDoc.Load(openDialog.FileName); }
          catch (XmlException ex) { MessageBox.Show(ex.Message); return; }
          // From here the current drawing, its undo and redo history and the file path are
          // discarded, so the imported result counts as unsaved, with no file path.
          ClearCustomNamesPanel();
          RenameListDropDownButton.Header = "События";
          RenameListDropDownButtonColor.Background = Brushes.Transparent;
          selectedTool.SetToolType(Tools.DrawToolType.Pointer);
          selectedTool.ClearAll();
          ElementsPanel.Items.Clear();
          ElementsPanelLabel.Content = "Всего элементов: 0";
          UndoPanel.Items.Clear();
          HistoryUndo.Clear();
          RedoPanel.Items.Clear();
          HistoryRedo.Clear();
          UndoSplitButton.IsEnabled = false;
          UndoIcon.Opacity = 0.25;
          RedoSplitButton.IsEnabled = false;
          RedoIcon.Opacity = 0.25;
          UpdateButtons();
          SimpleSaveButton.IsEnabled = false;
          openedfilepath = "";
          TitleFileNameLabel.Text = openedfilepath;
          saved = false;
          UnsavedStarLabel.Visibility = Visibility.Visible;
        
        
          Result = "";
          EventTable.Clear();
          CustomEventTables.Clear();
          ImportProgressBar.Value = 0;
          ImportProgressBarLabel.Text = "0%";
          CSPults.Clear();
          // Name lengths start at 1, not 0, because they are divisors in the font-size formulas;
          // XMLFileLoader only raises them.
          CSTextLength = PPTextLength = IOTextLength = 1;
          // Text that is not a byte leaves 0. Zero or more than 10 reverts to 1 with a message, so
          // "12" becomes 1.
          if (!byte.TryParse(CCNumberTextBox.Text, out SystemNumber))
          {
            SystemNumber = 0;
          }
          if (SystemNumber == 0 || SystemNumber>10)
          {
            SystemNumber = 1;
            CCNumberTextBox.Text = "1";
            MessageBox.Show("Нельзя вводить значения более 10, или пустые", "Параметр номер системы возвращен к прежнему значению");
          }
        
        
          // Loading comes after SystemNumber is settled, because the pultAddress value is
          // overridden by it.
          XMLFileLoader(xmlDoc, openDialog.FileName);

          // The worker is never started and only carries progress reports to
          // worker_ProgressChanged; WorkerReportsProgress must be true or ReportProgress throws.
          var inner_worker = new BackgroundWorker();
          inner_worker.WorkerReportsProgress = true;
          inner_worker.ProgressChanged += worker_ProgressChanged;
          MergeDouble();
        
          // The handler must be raised by a Border whose Tag holds the template name passed to
          // MainStructute; another sender leaves selector null.
          var selector = sender as Border;
          // Spaces are dropped, and the list is split on commas, parsed as bytes and sorted. 128
          // is appended at the end when absent, so "64, 32" becomes {32,64,128}.
          string[] deviderString = DeviderTextBox.Text.Replace(" ", "").Split(',');
          try
          {
            byte[] dividers = Array.ConvertAll(deviderString, byte.Parse);
            Array.Sort(dividers);
            SectionDividers = dividers;
            if (SectionDividers[SectionDividers.Length - 1] != 128)
            {
              List<byte> list = new List<byte>();
              bool add = true;
              foreach (byte divider in SectionDividers)
              {
                if(divider==128)
                {add=false;}
                list.Add(divider);
              }
              if (add)
              {
                list.Add(128);
              }
              SectionDividers = list.ToArray();
            }
          }
          catch {MessageBox.Show("Нельзя вводить значения более 255, или пустые(после запятой)", "Параметры деления столбцев возвращены к прежнему значению");

          // A parse failure, such as an empty item or a value above 255, keeps the previous
          // SectionDividers and rewrites the text box from them, joined by commas.
          string localDeviderString = "";
            foreach (byte b in SectionDividers)
            {
              localDeviderString += b;
              localDeviderString += ",";
            }

            DeviderTextBox.Text = localDeviderString.Remove(localDeviderString.Length - 1);
          }

          MainStructute(inner_worker, selector.Tag.ToString());
          // Once MainStructute returns, the remaining distance to 100 is passed as the progress
          // value.
          inner_worker.ReportProgress((int)(100 - ImportProgressBar.Value));

        
          CloseStartScreen_OnClick(null,null);
          StatusText.Content = "Данные импортированы";
        }

      
      }

      /// <summary>
      /// Reading pult address, event tables and sections from the imported file
      /// </summary>
      /// <param name="xmlDoc">loaded xml document</param>
      /// <param name="fileName">path of the imported file</param>
      private void XMLFileLoader(XmlDocument xmlDoc, string fileName)
      {
        // Only direct children of the root element are read, in document order; unknown names are
        // ignored.
        foreach (XmlNode node in xmlDoc.DocumentElement.ChildNodes)
        {
          if (node.Name == "pultAddress")
          {
            // byte.Parse throws for non-numeric or out-of-range text, and nothing in this method
            // catches it. Any SystemNumber other than 1 replaces the address from the file.
            CCadr = byte.Parse(node.InnerText);
            if (SystemNumber != 1)
            {
              CCadr = SystemNumber;
            }
          }

          if (node.Name == "eventTable")//processing event table
          {
            // index stays empty when the node has no index attribute.
            string index = "";
            foreach (XmlAttribute attribute in node.Attributes)
            {
              if (attribute.Name == "index")
              {
                index = attribute.Value;
                break;
              }
            }
            StackPanel table = new StackPanel();
            foreach (XmlNode child in node.ChildNodes)
            {
              // The name child adds an (index, name) pair and becomes the panel's Uid. Every other
              // child is kept as a Separator holding the element name and its text.
              if (child.Name == "name")
              {
                EventTable.Add(new KeyValuePair<string, string>(index, child.InnerText));
                table.Uid = child.InnerText;
              }
              else
              {
                Separator eventItem = new Separator();
                eventItem.Name = child.Name;
                eventItem.Uid = child.InnerText;
                table.Children.Add(eventItem);
              }
            }
            CustomEventTables.Add(table);
          }

          if (node.Name == "section")//processing section with its devices
          {
            SectionPult pult = new SectionPult();
            pult.Devices = new ArrayList();
            foreach (XmlAttribute attribute in node.Attributes)
            {
              if (attribute.Name == "address")
              {
                pult.Addr = byte.Parse(attribute.Value);
                break;
              }
            }
            foreach (XmlNode child in node.ChildNodes)
            {
              if (child.Name == "name")
              {
                pult.Name = child.InnerText;
                // CSTextLength tracks the longest section name, used for NewPult's font size.
                if (CSTextLength < pult.Name.Length)
                {
                  CSTextLength = pult.Name.Length;
                }
              }
              if (child.Name == "device")
              {
                Device device = new Device();
                device.IONames = new string[4];
                foreach (XmlAttribute attribute in child.Attributes)
                {
                  if (attribute.Name == "address")
                  {
                    device.Addr = byte.Parse(attribute.Value);
                    break;
                  }
                }
                // Settings are read only from the first child node of the device element.
                foreach (XmlNode setting in child.FirstChild.ChildNodes)
                {
                  if (setting.Name == "eventTable")
                  {
                    device.Table = setting.InnerText;
                    // "0" means no table and is stored as empty.
                    if (device.Table == "0")
                    {
                      device.Table = "";
                    }
                  }
                  if (setting.Name == "deviceName")
                  {
                    device.Name = setting.InnerText;
                    if (PPTextLength < device.Name.Length)
                    {
                      PPTextLength = device.Name.Length;
                    }
                  }
                  // Each of the four IO names also raises IOTextLength, shared by all IO labels.
                  if (setting.Name == "loop1Name")
                  {
                    device.IONames[0] = setting.InnerText;
                    if (IOTextLength < setting.InnerText.Length)
                    {
                      IOTextLength = setting.InnerText.Length;
                    }
                  }
                  if (setting.Name == "loop2Name")
                  {
                    device.IONames[1] = setting.InnerText;
                    if (IOTextLength < setting.InnerText.Length)
                    {
                      IOTextLength = setting.InnerText.Length;
                    }
                  }
                  if (setting.Name == "line3Name")
                  {
                    device.IONames[2] = setting.InnerText;
                    if (IOTextLength < setting.InnerText.Length)
                    {
                      IOTextLength = setting.InnerText.Length;
                    }
                  }
                  if (setting.Name == "line4Name")
                  {
                    device.IONames[3] = setting.InnerText;
                    if (IOTextLength < setting.InnerText.Length)
                    {
                      IOTextLength = setting.InnerText.Length;
                    }
                  }
                }
                pult.Devices.Add(device);
              }
            }
            CSPults.Add(pult);
          }
        }
      }
    }
  }
