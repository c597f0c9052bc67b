/*
 * Builds the on-screen layout of the sections and their devices in two passes over CSPults. The
 * first pass counts lines per section and the extra spacing units that SectionDividers add. From
 * those it derives a horizontal step and a vertical step sized to a 1920×1080 area. The second
 * pass creates a WPF shape for each named loop and for each device, tags it through Prop's setters
 * with the CCadr, section, device, loop and type values, and hands each section to NewPult.
 * NewPult returns the running horizontal position for the next section. SearchDefaultIOStrings is
 * used in both passes with the same arguments, so the counted lines match the shapes that are
 * created.
 */
using System.Collections;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Ink;
using System.Xml.Serialization;
using System.Linq;
using System.Xml.Schema;
using System;
using Fluent;
using Xceed.Wpf.Toolkit;
using VisualEditor.Tools;

namespace VisualEditor
{
    #region Pult Class
    public partial class MainWindow : MahApps.Metro.Controls.MetroWindow, IRibbonWindow
    {

        /// <summary>
        /// Создает графическое представление с помощью файла PultConfiguration.xml
        /// </summary>
        #region Обработка конфигурационного файла
        public byte CCadr;
        /// <summary>
        /// Progress goes through the worker: 5 after the scale is known, then once per section. The
        /// custom event table panels are coloured only after every section has been laid out.
        /// </summary>
        private void MainStructute(BackgroundWorker worker, string Template)
        {
            // DF_CNT is summed over all sections and widens the horizontal divisor; maxRows is the
            // largest per-section line count and sets the vertical divisor.
            int DF_CNT = 0;
            int maxRows = 0;
            int maxDevices = 0;

            int SectionHeight;
            int SectionWidth;
            double leftpoint;

            int dividerIndex;
            byte Divider;
            int rowCount;

            #region Просчет количества входств, количества устройств и расчет масштаба
            #region Просчет количества входов и устройств
            // This first pass only measures. It creates no elements, and its line count has to
            // follow the same template rules that NewPult uses to place shapes.
            foreach (SectionPult CS in CSPults)
            {
                // The divider walk restarts for each section, so every section is matched against
                // SectionDividers from its first entry. SectionDividers needs at least one
                // element, or the indexing here throws.
                dividerIndex = 0;
                Divider = SectionDividers[dividerIndex];
                rowCount = 1;

                bool pastLastDivider = false;

                if (CS.Devices.Count > maxDevices)
                {
                    maxDevices = CS.Devices.Count;
                }

                foreach (Device PP in CS.Devices)
                {
                    #region Разрыв строки
                    // When a device address reaches the current divider, a new row starts. The
                    // next divider is taken and DF_CNT counts the extra row. After the last
                    // divider, pastLastDivider marks the section so that it adds only one extra row
                    // in total, however many devices pass the last divider.
                    if (PP.Addr >= Divider)
                    {
                        if ((dividerIndex + 1) < SectionDividers.Length)
                        {
                            dividerIndex++;
                            Divider = SectionDividers[dividerIndex];
                            DF_CNT++;
                        }
                        else
                        {
                            pastLastDivider = true;
                        }
                    }
                    #endregion
                    // rowCount is not reset when a divider is crossed, so it totals the lines of
                    // the whole section. Each device adds one line, and Iconic and Multi add a
                    // second.
                    rowCount++;

                    if (Template == "Iconic" || Template == "Multi")
                        rowCount++;

                    #region Подсчет входов
                    int loopsInLine = 0;
                    // Each device address covers four loop names: names 0–3 belong to Addr, 4–7 to
                    // Addr+1, and so on. IO >> 2 picks the address offset.
                    for (byte IO = 0; IO < PP.IONames.Length; IO++)
                    {
                        // The address is built as int + int and then turned into text, so Addr 3
                        // with IO 5 gives "4" and not "31". Loops still carrying their default
                        // label are skipped and take no line.
                        if (!SearchDefaultIOStrings(CS.Addr.ToString(), PP.Addr + (IO >> 2) + "", PP.IONames[IO]))
                        {
                            if (Template == "Iconic" || Template == "Multi")
                            {
                                // In the Iconic and Multi templates four loops fit on one line, so
                                // a new line is added before the 5th, 9th and later loops. The
                                // first line is already counted by the rowCount++ above for each
                                // device. In the other templates every loop takes its own line.
                                if (loopsInLine == 4)
                                {
                                    rowCount++;
                                    loopsInLine = 0;
                                }
                            }
                            else
                            {
                                rowCount++;
                            }

                            // loopsInLine counts only named loops. It feeds the four-per-line wrap
                            // and is ignored by the other templates.
                            loopsInLine++;
                        }
                    }
                    #endregion
                }

                #region Подсчет высоты разделителя расчета
                if (rowCount > maxRows)
                {
                    maxRows = rowCount;
                }
                #endregion

                // Adding here, after the device loop, gives at most one extra unit per section for
                // passing its last divider.
                if (pastLastDivider)
                {
                    DF_CNT++;
                }
            }
            #endregion

            #region Рассчет масштаба
            #region Выставление масштаба в соответствии с количесвтом устройств
            int MaxRes = 1920;
            // Integer division. For example, 5 sections and DF_CNT = 2 give 1920 / (5 + 4 + 2) =
            // 174. The + 4 keeps the denominator positive even when CSPults is empty.
            SectionWidth = MaxRes / (CSPults.Count + 4 + DF_CNT);

            // A divisor above 1 replaces the divider-based count: each section takes that many
            // steps and DF_CNT is ignored. For example, 5 sections with a value of 3 give 1920 /
            // (15 + 4) = 101.
            if (CrazyDeviderUpDown.Value > 1)
            {
                SectionWidth = MaxRes / (CSPults.Count * (int)CrazyDeviderUpDown.Value + 4);
            }
            #endregion

            #region Выставление масштаба в соответствии с количесвтом входов
            MaxRes = 1080;
            // The vertical step fits the tallest section, plus 10 lines of margin, into 1080. For
            // example, maxRows = 26 gives SectionHeight = 1080 / 36 = 30. This is integer division,
            // so the result rounds down.
            SectionHeight = MaxRes / (maxRows + 10);
            #endregion
            #endregion
            #endregion

            // leftpoint is the running position for the layout, and it starts two steps in. Each
            // NewPult call returns the position for the next section.
            leftpoint = SectionWidth * 2;
            worker.ReportProgress(5);

            foreach (SectionPult PULT in CSPults)
            {
                // GD and IO are parallel lists. Entry i of GD is device i's info rectangle, and
                // entry i of IO is the list of that device's loop shapes.
                ArrayList GD = new ArrayList();
                ArrayList IO = new ArrayList();
                Rectangle Cord_DINF;

                foreach (Device DEV in PULT.Devices)
                {
                    ArrayList T = new ArrayList();
                    FrameworkElement Cord;
                    // Tables are keyed by name everywhere else; the device holds the table's index.
                    string tableName = EventTable.FirstOrDefault(t => t.Key == DEV.Table).Value;

                    // j runs over every loop name of the device. The same j >> 2 and j & 3 split
                    // as in the first pass turns it into an address and a position within it.
                    for (byte j = 0; j < DEV.IONames.Length; j++)
                    {
                        // For example, Addr 10 and j = 6 give PPAdr 11 and IOAdr 2.
                        byte PPAdr = (byte)(DEV.Addr + (j >> 2));
                        byte IOAdr = (byte)(j & 3);
                        FrameworkElement fe;                        

                        // Only the Iconic template differs here: positions 0 and 1 are drawn as
                        // ellipses and positions 2 and 3 as rectangles. The other templates use
                        // rectangles for all four.
                        if (Template == "Iconic")
                        {                            
                            if(IOAdr <= 1)
                                fe = new Ellipse();                            
                            else
                                fe = new Rectangle();
                        }
                        else
                            fe = new Rectangle();
                        
                        // These attached values are what identifies the shape later: controller,
                        // section, device address, loop position, type "IINP", the loop name as
                        // ID, and the device's event table name.
                        Prop.SetCCAdr(fe, CCadr);
                        Prop.SetCSAdr(fe, PULT.Addr);
                        Prop.SetPPAdr(fe, PPAdr);
                        Prop.SetIO(fe, IOAdr);
                        Prop.SetDevType(fe, "IINP");
                        Prop.SetID(fe, DEV.IONames[j]);
                        Prop.SetCustomNames(fe, tableName);

                        // The shape is tagged before this check, but a default-labelled loop is
                        // left out of T. The list then holds only the loops the first pass
                        // counted.
                        if (!SearchDefaultIOStrings(PULT.Addr.ToString(), DEV.Addr + (j >> 2) + "", DEV.IONames[j]))
                        {
                            T.Add(fe);
                        }
                    }

                    // T is added even when empty, so IO stays index-aligned with GD.
                    IO.Add(T);

                    Cord = new Rectangle();
                   
                    Prop.SetCCAdr(Cord, CCadr);
                    Prop.SetCSAdr(Cord, PULT.Addr);
                    Prop.SetPPAdr(Cord, DEV.Addr);
                    // Loop positions only range 0–3, so IO = 4 together with type "DINF" marks the
                    // device's own info element rather than one of its loops.
                    Prop.SetIO(Cord, 4);
                    Prop.SetDevType(Cord, "DINF");
                    Prop.SetID(Cord, DEV.Name);  
                    Prop.SetCustomNames(Cord, tableName);

                    GD.Add(Cord);
                }

                // The section's own header element uses device address 0 and the section name.
                // Unlike the device elements, it gets no custom table name.
                Cord_DINF = new Rectangle();

                Prop.SetCCAdr(Cord_DINF, CCadr);
                Prop.SetCSAdr(Cord_DINF, PULT.Addr);
                Prop.SetPPAdr(Cord_DINF, 0);
                Prop.SetIO(Cord_DINF, 4);
                Prop.SetDevType(Cord_DINF, "DINF");
                Prop.SetID(Cord_DINF, PULT.Name);
                
                // NewPult receives the section header, the device and loop lists, both steps and
                // the template. Its return value becomes the start position for the next section.
                leftpoint = NewPult(leftpoint, Cord_DINF, GD, IO, SectionHeight, SectionWidth, Template);

                SortElementsPanel();

                // Each call reports 80 / CSPults.Count; with four sections that is 20 each time.
                // The loop only runs when the count is at least 1, so the division cannot be by
                // zero.
                worker.ReportProgress(80 / CSPults.Count);
            }


            // Every custom event table panel gets a yellow background, and a list is created for
            // it with the same colour.
            foreach (StackPanel s in CustomEventTables)
            {
                s.Background = System.Windows.Media.Brushes.Yellow;
                CreateNewCustomList(System.Windows.Media.Colors.Yellow, s);
            }
        }

        private static void CreateStageFile(string Stage, int number, bool stageFound)
        {
        }
        /// <summary>
        /// Returns the opening of an SVG plan whose background image is "StagePlan" plus the number
        /// plus ".jpg". For example, 3 gives StagePlan3.jpg. The sample shapes have ids starting
        /// IINP_ and DINF_, the same type strings that MainStructute assigns. The text ends inside
        /// an open tspan, so a caller has to append the legend text and close the open text, g and
        /// svg elements.
        /// </summary>
        private static string NewStagePlan(int number)
        {
            return
                    "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"no\"?>" +
                     "<!-- Created by M7toVisual Converter -->" +
                     "<svg   xmlns:dc=\"http://purl.org/dc/elements/1.1/\"   xmlns:cc=\"http://creativecommons.org/ns#\"   xmlns:rdf=\"http://www.w3.org/1999/02/22-rdf-syntax-ns#\"   xmlns:svg=\"http://www.w3.org/2000/svg\"   xmlns=\"http://www.w3.org/2000/svg\"   xmlns:xlink=\"http://www.w3.org/1999/xlink\"   xmlns:sodipodi=\"http://sodipodi.sourceforge.net/DTD/sodipodi-0.dtd\"   xmlns:inkscape=\"http://www.inkscape.org/namespaces/inkscape\"   width=\"2525\"   height=\"1600\"   id=\"svg5458\"   version=\"1.1\"   inkscape:version=\"0.48.2 r9819\"   sodipodi:docname=\"Типовой этаж\">\n" +
                     "<defs     id=\"defs5460\" /> <sodipodi:namedview     id=\"base\"     pagecolor=\"#ffffff\"     bordercolor=\"#666666\"     borderopacity=\"1.0\"     inkscape:pageopacity=\"0.0\"     inkscape:pageshadow=\"2\"     inkscape:zoom=\"0.35\"     inkscape:cx=\"1667.16\"     inkscape:cy=\"767.97298\"     inkscape:document-units=\"px\"     inkscape:current-layer=\"layer1\"     showgrid=\"false\"     fit-margin-top=\"0\"     fit-margin-left=\"0\"     fit-margin-right=\"0\"     fit-margin-bottom=\"0\"     inkscape:window-width=\"1680\"     inkscape:window-height=\"987\"     inkscape:window-x=\"1272\"     inkscape:window-y=\"-8\"     inkscape:window-maximized=\"1\"     showguides=\"true\"     inkscape:guide-bbox=\"true\" />" +
                     "<metadata     id=\"metadata5463\"><rdf:RDF><cc:Work         rdf:about=\"\"><dc:format>image/svg+xml</dc:format><dc:type           rdf:resource=\"http://purl.org/dc/dcmitype/StillImage\" /><dc:title></dc:title></cc:Work></rdf:RDF></metadata>" +
                     "<g     inkscape:label=\"Layer 1\"     inkscape:groupmode=\"layer\"     id=\"layer1\"     transform=\"translate(733.57147,307.63779)\">" +
                     "<image       y=\"-307.63779\"       x=\"-733.57147\"       id=\"image6037\"       xlink:href=\"StagePlan" + number.ToString() + ".jpg\"       height=\"1600\"       width=\"2525\" />" +
                     "<path       inkscape:connector-curvature=\"0\"       style=\"fill:#ffff00;fill-opacity:0.39108911;stroke:none\"       d=\"m 591.22292,151.46414 -147.375,0.34375 -0.2812,61.5625 -0.9688,0 0,332.18753 -277.53125,0.625 0.5,-20.4688 -175.5,-0.75 -0.3125,101.6875 209.53125,0.3438 -0.25,27.2187 109.0937,0.094 -0.3437,-27.3125 723.37508,-0.3437 -0.7187,27.8437 110.375,0.7188 -0.7188,-27.9688 209.625,0.5 -0.5,-103.0312 -176.2812,1 -0.5,19.6875 -275.53134,0.25 -2.4687,-323.56253 -303.28134,-0.4375 0.062,-70.1875 z\" "+
                     "id=\"IINP_X1\" />" +
                     " <path     inkscape:connector-curvature=\"0\"  style=\"fill:#ff0000;fill-opacity:0.39108911;stroke:none\"       d=\"m -422.5,950.21934 199.64286,-2.1429 -1.07143,69.64286 725.53037,-0.5545 0,-55.55836 335.5411,0.3986 -1.0715,54.99996 726.0715,-0.089 -0.01,-69.57766 195.0072,-1.0473 -2.8572,-733.0357 -196.8219,0.586 0,-62.37692 -499.3388,0.36235 0.089,61.25 -163.9286,0.71428 2.5383,331.8854 275.5191,-0.25254 0.5051,-19.69797 176.2716,-1.01015 0.5051,103.03556 -209.6067,-0.50508 0.6961,27.97335 -110.3541,-0.71458 0.7143,-27.85714 -723.3928,0.35714 0.3571,27.32143 -109.10713,-0.0893 0.26786,-27.23214 -209.55357,-0.35714 0.31671,-101.67988 175.51401,0.75762 -0.50508,20.45559 277.5315,-0.60476 0.01,-332.24051 -162.50828,-0.25254 0.37881,-61.36676 -499.03914,0.24373 -0.98215,61.38393 -202.47667,-0.4503 z\"   "+
                     "id=\"IINP_X2\" />" +
                     " <g       id=\"FILE_menu\"       transform=\"matrix(0.8,0,0,0.8,-577.87589,-183.12071)\"       style=\"fill:#ffffff\">" +
                     "   <text         xml:space=\"preserve\"         style=\"font-size:40px;font-style:normal;font-variant:normal;font-weight:normal;font-stretch:normal;text-indent:0;text-align:start;text-decoration:none;line-height:125%;letter-spacing:0px;word-spacing:0px;text-transform:none;direction:ltr;block-progression:tb;writing-mode:lr-tb;text-anchor:start;baseline-shift:baseline;color:#000000;fill:#000000;fill-opacity:1;fill-rule:nonzero;stroke:none;stroke-width:1px;marker:none;visibility:visible;display:inline;overflow:visible;enable-background:accumulate;font-family:Segoe UI;-inkscape-font-specification:Segoe UI\"         x=\"-21.357883\"         y=\"223.47447\"         id=\"text6614\"         sodipodi:linespacing=\"125%\">" +
                     "<tspan           sodipodi:role=\"line\"           id=\"tspan6616\"           x=\"-21.357883\"           y=\"223.47447\">К таблице</tspan></text>" +
                     "<rect         style=\"fill:none;stroke:#000000;stroke-opacity:1\"         id=\"rect3547-40\"         width=\"192.28101\"         height=\"49\"         x=\"-24.754246\"         y=\"187.69518\" /></g>" +
                     " <path       style=\"font-size:medium;font-style:normal;font-variant:normal;font-weight:normal;font-stretch:normal;text-indent:0;text-align:start;text-decoration:none;line-height:normal;letter-spacing:normal;word-spacing:normal;text-transform:none;direction:ltr;block-progression:tb;writing-mode:lr-tb;text-anchor:start;baseline-shift:baseline;color:#000000;fill:#ff6600;fill-opacity:1;stroke:none;stroke-width:0.54000002;marker:none;visibility:visible;display:inline;overflow:visible;enable-background:accumulate;font-family:Sans;-inkscape-font-specification:Sans\"       d=\"m 578.10922,532.41339 c -0.0963,0.1499 -0.0963,0.30744 0,0.45745 0,0.0916 0,0.18299 0,0.27462 0.0741,0.001 0.15557,0.001 0.22965,0 0,0.0621 0,0.12063 0,0.18299 0.1852,0.10978 0.42226,0.20142 0.69636,0.27461 0.0741,0.0366 0.14816,0.0621 0.22965,0.0913 0.0741,0.001 0.15556,0.001 0.22965,0 0.22965,0 0.4667,0 0.69635,0 0.0741,0.001 0.15557,0.001 0.22965,0 l 0.92601,0 86.58167,0 0.926,0 c 0.47412,0.0366 0.96009,0 1.38902,-0.0913 0.27409,-0.0732 0.51115,-0.16483 0.69635,-0.27461 0.003,-0.0366 0.003,-0.0624 0,-0.0913 0.0815,-0.0366 0.16298,-0.0586 0.22965,-0.0913 0.23706,-0.23071 0.23706,-0.49953 0,-0.73193 0.003,-0.0366 0.003,-0.0624 0,-0.0913 l 0,-34.12609 c 0,-0.0624 0,-0.12062 0,-0.18298 0,-0.0624 0,-0.12062 0,-0.18298 0,-0.0624 0,-0.12062 0,-0.18298 -0.0741,-0.0624 -0.14075,-0.12443 -0.22965,-0.18298 -0.0741,-0.0951 -0.11853,-0.1903 -0.22965,-0.27433 -0.20742,-0.077 -0.43707,-0.13907 -0.69635,-0.18298 -0.0741,-10e-4 -0.15557,-10e-4 -0.22965,0 -0.0741,-0.0366 -0.14817,-0.0624 -0.22965,-0.0913 -0.0741,-10e-4 -0.15557,-10e-4 -0.22965,0 -0.15557,0 -0.31114,0 -0.4593,0 l -0.69636,0 -86.81354,0 -0.92601,0 c -0.22224,-0.0439 -0.45189,-0.0732 -0.69636,-0.0913 -0.0815,0.0366 -0.16297,0.0586 -0.22965,0.0913 -0.0815,0.0366 -0.16297,0.0586 -0.22964,0.0913 -0.0815,0.0366 -0.16298,0.0586 -0.22965,0.0913 -0.16298,0.0366 -0.31855,0.055 -0.4593,0.0914 -0.0963,0.0585 -0.17039,0.12062 -0.22965,0.18298 -0.0963,0.0586 -0.17039,0.12062 -0.22965,0.18298 -0.004,0.0366 -0.004,0.0624 0,0.0914 -0.004,0.0366 -0.004,0.0624 0,0.0916 0,0.0621 0,0.12062 0,0.18298 0,0.0913 0,0.18299 0,0.27433 0.29632,34.01703 0,0.0366 0,34.21754 z\"  inkscape:connector-curvature=\"0\"       sodipodi:nodetypes=\"ccccccccccccccccccccccccccccccccccccccccccccc\" "+
                     "id=\"IINP_X3\"    />" +
                     " <rect       style=\"fill:#00ff00;fill-opacity:0.39108911;stroke:#000000;stroke-width:0.69861966;stroke-opacity:1\"     width=\"27.979952\"       height=\"6.1942363\"       x=\"607.17065\"       y=\"546.49719\" "+
                     "id=\"DINF_X0\" />" +
                     "<text       xml:space=\"preserve\"       style=\"font-size:10px;font-style:normal;font-variant:normal;font-weight:normal;font-stretch:normal;text-indent:0;text-align:start;text-decoration:none;line-height:125%;letter-spacing:0px;word-spacing:0px;text-transform:none;direction:ltr;block-progression:tb;writing-mode:lr-tb;text-anchor:start;baseline-shift:baseline;color:#000000;fill:#ff0000;fill-opacity:1;fill-rule:nonzero;stroke:none;stroke-width:1px;marker:none;visibility:visible;display:inline;overflow:visible;enable-background:accumulate;font-family:Segoe UI;-inkscape-font-specification:Segoe UI\"       x=\"1564.6429\"       y=\"-162.28067\"       id=\"legend\"       sodipodi:linespacing=\"125%\"> "+
                     "<tspan         sodipodi:role=\"line\"         id=\"tspan6612\"         x=\"1564.6429\"         y=\"-162.28067\"> ";
        }

        #region Коррекция считывания
        /// <summary>
        /// Проверяет графические имена извеленные из файла PultConfiguration на неподдерживаемые символы.
        /// </summary>
        /// <param Name="Name">Входное имя</param>
        /// <returns>Исправленное имя</returns>
        public string CheckSymbols(string Name)
        {
            // A null name is returned as null without changes.
            string fixedName = Name;
            if (Name != null)
            {
                // Every replacement token is made of letters and digits only, so no later call can
                // hit text put in by an earlier one. The order of these calls therefore does not
                // change the result.
                fixedName = fixedName.Replace(".", "opcode00");
                fixedName = fixedName.Replace(",", "opcode01");
                fixedName = fixedName.Replace(";", "opcode02");
                fixedName = fixedName.Replace(":", "opcode03");
                fixedName = fixedName.Replace("\"", "opcode04");
                fixedName = fixedName.Replace("'", "opcode05");
                fixedName = fixedName.Replace("\\", "opcode06");
                fixedName = fixedName.Replace("/", "opcode07");
                fixedName = fixedName.Replace("*", "opcode08");
                fixedName = fixedName.Replace("+", "opcode09");
                fixedName = fixedName.Replace("-", "opcode10");
                fixedName = fixedName.Replace("?", "opcode11");
                fixedName = fixedName.Replace("#", "opcode12");
                fixedName = fixedName.Replace("`", "opcode13");
                fixedName = fixedName.Replace("~", "opcode14");
                fixedName = fixedName.Replace("!", "opcode15");
                fixedName = fixedName.Replace("@", "opcode16");
                fixedName = fixedName.Replace("№", "opcode17");
                fixedName = fixedName.Replace("$", "opcode18");
                fixedName = fixedName.Replace("%", "opcode19");
                fixedName = fixedName.Replace("^", "opcode20");
                fixedName = fixedName.Replace("&", "opcode21");
                fixedName = fixedName.Replace("(", "opcode22");
                fixedName = fixedName.Replace(")", "opcode23");
                fixedName = fixedName.Replace("{", "opcode24");
                fixedName = fixedName.Replace("}", "opcode25");
                fixedName = fixedName.Replace("[", "opcode26");
                fixedName = fixedName.Replace("]", "opcode27");
                fixedName = fixedName.Replace("|", "opcode28");
                fixedName = fixedName.Replace("_", "opcode29");
                fixedName = fixedName.Replace("=", "opcode30");
                // Spaces map to opcode55. For example, "A.B 1" becomes "Aopcode00Bopcode551".
                fixedName = fixedName.Replace(" ", "opcode55");
            }
            return fixedName;
        }
        /// <summary>
        /// Проверяет номер шлейфа, если тот является стандартным (без имени) то он игнорируются
        /// </summary>
        /// <param Name="CS">Адрес пульта</param>
        /// <param Name="DD">Адрес устройства</param>
        /// <param Name="REF">Имя шлейфа (или его отсутсвие)</param>
        /// <returns>ложь/истина</returns>


        public bool SearchDefaultIOStrings(string CS, string DD, string REF)
        {
            // Builds the four default labels an address can carry and checks whether REF equals
            // one of them. For example, CS "2" and DD "5" give "Aдpec 2.5 Шлeйф 1" through "Aдpec
            // 2.5 Л.c. 4".
            bool search = false;
            string str = "Aдpec " + CS + "." + DD + " ";
            // compare is a shared field that is cleared and refilled on every call, so its
            // contents reflect only the most recent call.
            compare.Clear();

            compare.Add(str + "Шлeйф 1");
            compare.Add(str + "Шлeйф 2");
            compare.Add(str + "Л.c. 3");
            compare.Add(str + "Л.c. 4");
            // The match is exact and ordinal: every character and the case must equal the literals
            // above. A name matches whichever of the four positions it is at, and a null REF
            // matches none.
            foreach (var item in compare)
            {
                if (((string)item) == REF)
                {
                    search = true;
                    break;
                }
            }

            return search;
        }
        #endregion
    }
    #endregion
    #endregion
}
