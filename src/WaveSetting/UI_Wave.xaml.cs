/*
 * A WPF panel for viewing and editing one of 32 waveforms held by a WaveBoard. Selecting a wave
 * number copies that wave's base parameters and ten time/power points from the board into text
 * boxes and a chart. TextChanged handlers parse and range-check each entry, paint the box to show
 * the result, and keep the parsed numbers in nullable fields and two chart arrays. The Edit button
 * switches between viewing and editing: while editing, the edit flag stops Refresh from
 * overwriting input, and Apply revalidates everything, compares it with the board's registers and
 * writes only the groups that differ. Validity is later read back from box colours, so the brush
 * each check assigns is part of the validation state.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using WaveBoard_Lib;

namespace WaveSetting
{
    /// <summary>
    /// UI_Wave.xaml 的交互逻辑
    /// </summary>
    public partial class UI_Wave : UserControl
    {
        /// <summary>
        /// Board supplied by Init; every read, write and refresh below checks it for null and does
        /// nothing without it.
        /// </summary>
        WaveBoard waveBoard;
        /// <summary>
        /// True while the panel is in edit mode; the Refresh_* helpers skip updating controls while
        /// it is set, so values being typed are not replaced by board data.
        /// </summary>
        bool edit = false;
        /// <summary>
        /// These brush instances also serve as validation state: NumericalFormatOK(TextBox) and
        /// NumericalFormatOK_Border(TextBox) compare a box's Background or BorderBrush with
        /// brush_White and brush_Gray by reference, so only a box painted by a passing check counts
        /// as valid.
        /// </summary>
        SolidColorBrush brush_Red = new SolidColorBrush(Colors.Red);
        SolidColorBrush brush_Black = new SolidColorBrush(Colors.Black);
        SolidColorBrush brush_White = new SolidColorBrush(Colors.White);
        SolidColorBrush brush_Gray = new SolidColorBrush(Color.FromArgb(255, 171, 173, 179));
        /// <summary>
        /// Selected wave number, copied from combo_WaveNo.SelectedIndex; -1 means nothing is
        /// selected, and Refresh then does nothing.
        /// </summary>
        int index_Wave = -1;
        /// <summary>
        /// Last parsed values of the parameter boxes, set through the out parameters of the checks;
        /// null when the text could not be parsed, but a number outside its range is still kept.
        /// </summary>
        int? freq = null;
        /// <summary>
        /// Upper limit for the release time, set once a frequency parses: 1000 divided by the
        /// frequency in Hz, or the fixed large bound when the frequency is 0. It stays null until a
        /// frequency has parsed.
        /// </summary>
        double? releasing_Time_Max = null;
        double? releasing_Time = null;
        int? start_Power = null;
        int? pulses_Count = null;
        int? front_Pulses_Count = null;
        int? back_Pulses_Count = null;
        /// <summary>
        /// Ten chart points; slot i holds the parsed value of tb_T(i+1) and tb_P(i+1). Text that
        /// fails to parse leaves the slot at its previous value, and trailing zeros in the time
        /// array mark unused points.
        /// </summary>
        double[] data_Chart_X = new double[10];
        int[] data_Chart_Y = new int[10];

        public UI_Wave()
        {
            InitializeComponent();

            // Wave numbers 0 to 31 are added in order, so a selected index equals the wave number
            // used to index waveBoard.waves.
            for (int i = 0; i < 32; i++)
            {
                combo_WaveNo.Items.Add(i);
            }

            // Every TextBox directly inside grid_Points gets the shared point handler, which tells
            // time boxes from power boxes by their names.
            foreach (UIElement item in grid_Points.Children)
            {
                if (item is TextBox)
                {
                    TextBox temp = item as TextBox;
                    temp.TextChanged += Tb_Point_TextChanged;
                }
            }

            // Sets the initial captions for the current language.
            RefreshLanguage();
        }

        /// <summary>
        /// 波形板初始化
        /// </summary>
        public void Init(WaveBoard board)
        {
            waveBoard = board;
        }

        /// <summary>
        /// 语言刷新
        /// </summary>
        public void RefreshLanguage()
        {
            // Any exception while setting captions is swallowed, and the captions after the
            // failing one keep their old text.
            try
            {
                if (MainWindow.isEnglish)
                {
                    lb_WaveNo.Content = "Wave No:";
                    lb_WaveNo.FontSize = 20;
                    btn_Cancel.Content = "Cancel";
                    btn_Edit.Content = "Edit";
                    lb_Part.Content = "Part";
                    lb_Time.Content = "Time(ms)";
                    lb_Power.Content = "Power(%)";
                    btn_Save.Content = "Save";
                    lb_Freq.Content = "Freq(Hz)：";
                    lb_Releasing_Time.Content = "Releasing Time(ms)：";
                    lb_Start_Power.Content = "Start Power(%)：";
                    lb_Pulses_Count.Content = "Number of All Pulses：";
                    lb_Front_Pulses_Count.Content = "Number of Start Pulses：";
                    lb_Back_Pulses_Count.Content = "Number of End Pulses：";
                    lb_Welding_Mode.Content = "Seam Welding Mode：";
                    item_Disable.Content = "Disable";
                    item_Enable.Content = "Enable";
                    grid_Param.Width = 550;
                }
                else
                {
                    lb_WaveNo.Content = "波形号：";
                    lb_WaveNo.FontSize = 24;
                    btn_Cancel.Content = "取消编辑";
                    btn_Edit.Content = "编辑";
                    lb_Part.Content = "波段";
                    lb_Time.Content = "时刻(ms)";
                    lb_Power.Content = "功率(%)";
                    btn_Save.Content = "保存";
                    lb_Freq.Content = "频率(Hz)：";
                    lb_Releasing_Time.Content = "释放时间(ms)：";
                    lb_Start_Power.Content = "起始功率(%)：";
                    lb_Pulses_Count.Content = "总脉冲个数：";
                    lb_Front_Pulses_Count.Content = "前段脉冲个数：";
                    lb_Back_Pulses_Count.Content = "后段脉冲个数：";
                    lb_Welding_Mode.Content = "脉冲缝焊模式：";
                    item_Disable.Content = "关 闭";
                    item_Enable.Content = "启 用";
                    grid_Param.Width = 510;
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// 编辑/应用按钮事件
        /// </summary>
        private void btn_Edit_Click(object sender, RoutedEventArgs e)
        {
            // The button caption doubles as the mode flag: "Apply" or "应用" means edit mode is
            // active and this click validates and writes, while any other caption enters edit
            // mode. Both language captions are tested, so the check works whichever language set
            // the caption.
            if (btn_Edit.Content.ToString() == "应用" || btn_Edit.Content.ToString() == "Apply")
            {
                bool checkFormat = true;
                if (checkFormat)
                {
                    // Each parameter is parsed again here instead of trusting the values kept by
                    // the TextChanged handlers, which also refreshes its border colour; the first
                    // failure shows a message and returns before anything is written.
                    if (NumericalFormatOK_Border(tb_Freq, 0, 10000, out freq) != true)
                    {
                        if (MainWindow.isEnglish)
                        {
                            MessageBox.Show("Frequency input error!");
                        }
                        else
                        {
                            MessageBox.Show("频率输入错误！");
                        }
                        return;
                    }
                    // The release time limit depends on the frequency: the fixed bound applies
                    // without a parsed frequency, otherwise 1000/freq applies, so 250 Hz allows 0
                    // to 4 ms.
                    if (releasing_Time_Max == null)
                    {
                        if (NumericalFormatOK_Border(tb_Releasing_Time, 0.00, 429496729.5, out releasing_Time) != true)
                        {
                            if (MainWindow.isEnglish)
                            {
                                MessageBox.Show("Releasing time input error!");
                            }
                            else
                            {
                                MessageBox.Show("释放时间输入错误！");
                            }
                            return;
                        }
                    }
                    else
                    {
                        if (NumericalFormatOK_Border(tb_Releasing_Time, 0.00, releasing_Time_Max.Value, out releasing_Time) != true)
                        {
                            if (MainWindow.isEnglish)
                            {
                                MessageBox.Show("Releasing time input error!");
                            }
                            else
                            {
                                MessageBox.Show("释放时间输入错误！");
                            }
                            return;
                        }
                    }
                    // Start power must lie in 0 to 100 percent, bounds included.
                    if (NumericalFormatOK_Border(tb_Start_Power, 0, 100, out start_Power) != true)
                    {
                        if (MainWindow.isEnglish)
                        {
                            MessageBox.Show("Start power input error!");
                        }
                        else
                        {
                            MessageBox.Show("起始功率输入错误！");
                        }
                        return;
                    }
                    // A welding mode must be chosen; indexes 0 and 1 are the only values that lead
                    // to a write further down.
                    if (combo_Welding_Mode.SelectedIndex < 0)
                    {
                        if (MainWindow.isEnglish)
                        {
                            MessageBox.Show("Please set whether the pulse seam welding mode is enabled!");
                        }
                        else
                        {
                            MessageBox.Show("请设定脉冲缝焊模式是否启用！");
                        }
                        return;
                    }
                    // The three pulse counts (1 to 65535) are only checked when index 1 is
                    // selected; with index 0 their boxes are disabled and the fields keep whatever
                    // the TextChanged handlers last parsed.
                    if (combo_Welding_Mode.SelectedIndex == 1)
                    {
                        if (NumericalFormatOK_Border(tb_Pulses_Count, 1, 65535, out pulses_Count) != true)
                        {
                            if (MainWindow.isEnglish)
                            {
                                MessageBox.Show("Input error of the number of pulses in the all!");
                            }
                            else
                            {
                                MessageBox.Show("总脉冲个数输入错误！");
                            }
                            return;
                        }
                        if (NumericalFormatOK_Border(tb_Front_Pulses_Count, 1, 65535, out front_Pulses_Count) != true)
                        {
                            if (MainWindow.isEnglish)
                            {
                                MessageBox.Show("Input error of the number of pulses in the start section!");
                            }
                            else
                            {
                                MessageBox.Show("前段脉冲个数输入错误！");
                            }
                            return;
                        }
                        if (NumericalFormatOK_Border(tb_Back_Pulses_Count, 1, 65535, out back_Pulses_Count) != true)
                        {
                            if (MainWindow.isEnglish)
                            {
                                MessageBox.Show("Input error of the number of pulses in the end section!");
                            }
                            else
                            {
                                MessageBox.Show("后段脉冲个数输入错误！");
                            }
                            return;
                        }
                    }
                    // Checks the ten point boxes found by the names tb_T1..tb_T10 and
                    // tb_P1..tb_P10. Times must lie between 0 and the parsed release time, so when
                    // releasing_Time is null every time box is painted red and the first one stops
                    // the apply.
                    for (int i = 1; i <= 10; i++)
                    {
                        var temp_T = grid_Points.FindName("tb_T" + i);
                        if (temp_T is TextBox)
                        {
                            TextBox result_Tb_T = temp_T as TextBox;
                            // The checks return true, false or null (unparsable text); "!= true"
                            // treats both false and null as failure.
                            if (NumericalFormatOK(result_Tb_T, 0.00, releasing_Time, out double? value_T) != true)
                            {
                                if (MainWindow.isEnglish)
                                {
                                    MessageBox.Show("Part" + i + ": Time input error!");
                                }
                                else
                                {
                                    MessageBox.Show("波段" + i + "：时刻输入错误！");
                                }
                                return;
                            }                           
                        }

                        var temp_P = grid_Points.FindName("tb_P" + i);
                        if (temp_P is TextBox)
                        {
                            TextBox result_Tb_P = temp_P as TextBox;
                            if (NumericalFormatOK(result_Tb_P, 0, 100, out int? value_P) != true)
                            {
                                if (MainWindow.isEnglish)
                                {
                                    MessageBox.Show("Part" + i + ": Power input error!");
                                }
                                else
                                {
                                    MessageBox.Show("波段" + i + "：功率输入错误！");
                                }
                                return;
                            }
                        }
                    }
                    // Finds the last nonzero time slot; zeros after it are unused points and are
                    // left out of the ordering check. For example, [0, 2, 4, 0, …] gives point_end
                    // = 2.
                    int point_end = -1;
                    for (int i = 9; i >= 0; i--)
                    {
                        if (data_Chart_X[i] != 0)
                        {
                            point_end = i;
                            break;
                        }
                    }
                    // Times up to point_end must not decrease; equal neighbours pass. [1, 5, 3]
                    // fails at i = 1, and the message reports i + 1 = 2, the number of the earlier
                    // part in the pair. A zero inside the used range, as in [1, 0, 3], also fails
                    // because 0 < 1.
                    for (int i = 0; i < point_end; i++)
                    {
                        if (data_Chart_X[i + 1] < data_Chart_X[i])
                        {
                            if (MainWindow.isEnglish)
                            {
                                MessageBox.Show("A single part time cannot be less than the last part time!\nIllegal part:" + (i + 1));
                            }
                            else
                            {
                                MessageBox.Show("单个波段时刻不可小于上一个波段时刻！\n非法波段：" + (i + 1));
                            }
                            return;
                        }
                    }
                }
                else
                {
                    if (combo_Welding_Mode.SelectedIndex < 0)
                    {
                        if (MainWindow.isEnglish)
                        {
                            MessageBox.Show("Please set whether the pulse seam welding mode is enabled!");
                        }
                        else
                        {
                            MessageBox.Show("请设定脉冲缝焊模式是否启用！");
                        }
                        return;
                    }
                    if (!NumericalFormatOK_Border(new TextBox[] {  tb_Freq, tb_Releasing_Time, tb_Start_Power, tb_Pulses_Count, tb_Front_Pulses_Count, tb_Back_Pulses_Count }))
                    {
                        if (MainWindow.isEnglish)
                        {
                            MessageBox.Show("Waveform basic information input error!");
                        }
                        else
                        {
                            MessageBox.Show("波形基本信息输入有误！");
                        }
                        return;
                    }
                    if (!NumericalFormatOK(new TextBox[] { tb_T1, tb_T2, tb_T3, tb_T4, tb_T5, tb_T6, tb_T7, tb_T8, tb_T9, tb_T10 }))
                    {
                        if (MainWindow.isEnglish)
                        {
                            MessageBox.Show("Time input error!");
                        }
                        else
                        {
                            MessageBox.Show("波段时刻输入有误！");
                        }
                        return;
                    }
                    if (!NumericalFormatOK(new TextBox[] { tb_P1, tb_P2, tb_P3, tb_P4, tb_P5, tb_P6, tb_P7, tb_P8, tb_P9, tb_P10 }))
                    {
                        if (MainWindow.isEnglish)
                        {
                            MessageBox.Show("Power input error!");
                        }
                        else
                        {
                            MessageBox.Show("波段功率输入有误！");
                        }
                        return;
                    }
                }
                // Writes happen only with a board. Edit mode can only be entered with a wave
                // selected, so index_Wave is a valid index here.
                if (waveBoard != null)
                {
                    // The base parameters are written together when any one of them differs from
                    // the board's register value. NoChange returns null for unparsable text, and
                    // null == false is false, so such a box does not count as a change.
                    if (NoChange(tb_Releasing_Time, waveBoard.waves[index_Wave].Releasing_Time.data) == false ||
                        NoChange(tb_Freq, waveBoard.waves[index_Wave].Freq.data) == false ||
                        NoChange(tb_Start_Power, waveBoard.waves[index_Wave].Start_Power.data) == false ||
                        NoChange(tb_Pulses_Count, waveBoard.waves[index_Wave].Pulses_Count.data) == false ||
                        NoChange(tb_Front_Pulses_Count, waveBoard.waves[index_Wave].Front_Pulses_Count.data) == false ||
                        NoChange(tb_Back_Pulses_Count, waveBoard.waves[index_Wave].Back_Pulses_Count.data) == false ||
                        NoChange(combo_Welding_Mode, waveBoard.waves[index_Wave].Welding_Mode.data) == false)
                    {
                        // Index 0 writes the welding mode as false and index 1 as true; the three
                        // pulse count values are sent in both cases.
                        if (combo_Welding_Mode.SelectedIndex == 0)
                        {
                            waveBoard.Write_Wave_Base(index_Wave, start_Power.Value, freq.Value, releasing_Time.Value, false, pulses_Count.Value, front_Pulses_Count.Value, back_Pulses_Count.Value);
                        }                            
                        else if (combo_Welding_Mode.SelectedIndex == 1)
                        {
                            waveBoard.Write_Wave_Base(index_Wave, start_Power.Value, freq.Value, releasing_Time.Value, true, pulses_Count.Value, front_Pulses_Count.Value, back_Pulses_Count.Value);
                        }                         
                        else
                        {
                        }                            
                    }
                    // Times and powers are compared and written as separate groups. Each group is
                    // written from the chart arrays filled by Tb_Point_TextChanged, not from the
                    // box text.
                    if (NoChange("tb_T", waveBoard.waves[index_Wave].PointsTime) == false)
                    {
                        waveBoard.Write_Wave_PointsTime(index_Wave, data_Chart_X);
                    }
                    if (NoChange("tb_P", waveBoard.waves[index_Wave].PointsPower) == false)
                    {
                        waveBoard.Write_Wave_PointsPower(index_Wave, data_Chart_Y);
                    }
                }                
                // Leaving edit mode resets the caption to Edit, re-enables wave selection, locks
                // the inputs and clears edit, so later Refresh calls update the boxes again.
                if (MainWindow.isEnglish)
                {
                    btn_Edit.Content = "Edit";
                }
                else
                {
                    btn_Edit.Content = "编辑";
                }                    
                combo_WaveNo.IsEnabled = true;
                btn_Cancel.IsEnabled = false;
                btn_Cancel.Opacity = 0.4;
                grid_Param.IsEnabled = false;
                grid_Points.IsEnabled = false;
                edit = false;
            }
            else
            {
                // Edit mode needs a selected wave, because Apply indexes waveBoard.waves with
                // index_Wave.
                if (combo_WaveNo.SelectedIndex < 0)
                {
                    if (MainWindow.isEnglish)
                    {
                        MessageBox.Show("Please select the waveform to be edited!");
                    }
                    else
                    {
                        MessageBox.Show("请选择需要编辑的波形！");
                    }
                }
                else
                {
                    // Entering edit mode locks the wave selector so index_Wave cannot change while
                    // editing, and sets edit so Refresh stops overwriting the boxes.
                    if (MainWindow.isEnglish)
                    {
                        btn_Edit.Content = "Apply";
                    }
                    else
                    {
                        btn_Edit.Content = "应用";
                    }                        
                    combo_WaveNo.IsEnabled = false;
                    btn_Cancel.IsEnabled = true;
                    btn_Cancel.Opacity = 1;
                    grid_Param.IsEnabled = true;
                    grid_Points.IsEnabled = true;
                    edit = true;
                }
            }
        }
        /// <summary>
        /// 判断是否数据没有更改
        /// </summary>
        private bool? NoChange(TextBox tb, object oldObj)
        {
            // Returns true when the box's number equals the old register value, false when it
            // differs or the old value cannot be converted, and null when the text itself is not a
            // number. For example, text "50" against an old 50 gives true, while "50.5" gives
            // false.
            double value;
            try
            {
                value = Convert.ToDouble(tb.Text);
            }
            catch
            {
                // Null lets callers tell unparsable input apart from a real difference; the "==
                // false" tests treat it as unchanged.
                return null;
            }

            bool result = false;
            try
            {
                // Both sides are compared as double, so the text "5" and an old value of 5.0 count
                // as equal.
                double oldData = Convert.ToDouble(oldObj);
                if (value == oldData)
                {
                    result = true;
                }
            }
            catch
            {

            }

            return result;
        }
        /// <summary>
        /// 判断是否数据没有更改
        /// </summary>
        private bool? NoChange(ComboBox combo, object oldObj)
        {
            // Compares the selected index with the old value converted to int. No selection gives
            // null, and a failed conversion gives false, which counts as a change.
            if (combo.SelectedIndex < 0)
            {
                return null;
            }
            else
            {
                int value = combo.SelectedIndex;

                bool result = false;
                try
                {
                    int oldData = Convert.ToInt32(oldObj);
                    if (value == oldData)
                    {
                        result = true;
                    }
                }
                catch
                {

                }

                return result;
            }
        }
        /// <summary>
        /// Walks the registers in order, pairing register i-1 with the box named header+i (for
        /// example "tb_T3" with register 2), and returns false at the first box that differs. Boxes
        /// that are not found and boxes with unparsable text are skipped, so the method returns
        /// true when no readable box changed.
        /// </summary>
        private bool NoChange(string header, Register[] register)
        {
            for (int i = 1; i <= register.Length; i++)
            {
                var temp_Tb = grid_Points.FindName(header + i);
                if (temp_Tb is TextBox)
                {
                    TextBox result_Tb = temp_Tb as TextBox;
                    if (NoChange(result_Tb, register[i - 1].data) == false)
                    {
                        return false;
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// 取消编辑按钮事件
        /// </summary>
        private void btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancel drops the edits: it performs the same control reset as a successful Apply but
            // writes nothing.
            if (MainWindow.isEnglish)
            {
                btn_Edit.Content = "Edit";
            }
            else
            {
                btn_Edit.Content = "编辑";
            }
            combo_WaveNo.IsEnabled = true;
            btn_Cancel.IsEnabled = false;
            btn_Cancel.Opacity = 0.4;
            grid_Param.IsEnabled = false;
            grid_Points.IsEnabled = false;
            // edit must be cleared before the reload below, because the Refresh helpers skip
            // updating while edit is true.
            edit = false;
            // Calls the selection handler directly to reload index_Wave and copy the board's
            // values back over the discarded input; the handler does not use its arguments.
            combo_WaveNo_SelectionChanged(null, null);
        }
        /// <summary>
        /// 保存按钮事件
        /// </summary>
        private void btn_Save_Click(object sender, RoutedEventArgs e)
        {
            // Issues only the board's parameter-saving write; the wave values themselves are
            // written by Apply.
            if (waveBoard != null)
            {
                waveBoard.Write_Work_Mode_ParamSaving();
            }            
        }
        /// <summary>
        /// 读取当前波形
        /// </summary>
        public void Read()
        {
            // Requests the selected wave's data from the board; Refresh is a separate call that
            // copies the board's stored values into the controls.
            if (waveBoard != null)
            {
                waveBoard.Read_WaveInfo(index_Wave);
            }            
        }
        /// <summary>
        /// 刷新数据
        /// </summary>
        public void Refresh()
        {
            // Copies every stored value of the selected wave into the controls. Each helper
            // returns without change when there is no board or edit mode is on. Setting text fires
            // the TextChanged handlers, which revalidate the boxes and redraw the chart.
            if (index_Wave >= 0)
            {
                Refresh_Start_Power();
                Refresh_Freq();
                Refresh_Releasing_Time();
                Refresh_Pulses_Count();
                Refresh_Front_Pulses_Count();
                Refresh_Back_Pulses_Count();
                Refresh_Welding_Mode();
                Refresh_PointsTime();
                Refresh_PointsPower();
            }                
        }

        private void Refresh_Start_Power()
        {
            if (waveBoard != null)
            {
                if (edit == false)
                {
                    try
                    {
                        // The conversion runs before the update is dispatched; if it throws, the
                        // box keeps its current text.
                        int temp = Convert.ToInt32(waveBoard.waves[index_Wave].Start_Power.data);
                        // Dispatcher.Invoke runs the update on the control's UI thread and waits
                        // for it, so the helper works when called from another thread. Text is
                        // only assigned when it differs, which avoids extra TextChanged events.
                        this.Dispatcher.Invoke(() =>
                        {
                            if (tb_Start_Power.Text != temp.ToString())
                            {
                                tb_Start_Power.Text = temp.ToString();
                            }
                        });
                    }
                    catch
                    {

                    }
                }
            }
        }

        private void Refresh_Freq()
        {
            if (waveBoard != null)
            {
                if (edit == false)
                {
                    try
                    {
                        // Same pattern as Refresh_Start_Power; a new frequency text triggers
                        // tb_Freq_TextChanged, which recomputes the release time limit.
                        int temp = Convert.ToInt32(waveBoard.waves[index_Wave].Freq.data);
                        this.Dispatcher.Invoke(() =>
                        {
                            if (tb_Freq.Text != temp.ToString())
                            {
                                tb_Freq.Text = temp.ToString();
                            }
                        });
                    }
                    catch
                    {

                    }
                }
            }
        }

        private void Refresh_Releasing_Time()
        {
            if (waveBoard != null)
            {
                if (edit == false)
                {
                    try
                    {
                        // The release time is kept as a double. Parsing and ToString both use the
                        // current culture, so the value is written to the box in the same format
                        // the checks parse.
                        double temp = Convert.ToDouble(waveBoard.waves[index_Wave].Releasing_Time.data);
                        this.Dispatcher.Invoke(() =>
                        {
                            if (tb_Releasing_Time.Text != temp.ToString())
                            {
                                tb_Releasing_Time.Text = temp.ToString();
                            }
                        });
                    }
                    catch
                    {

                    }
                }
            }
        }

        private void Refresh_Pulses_Count()
        {
            if (waveBoard != null)
            {
                if (edit == false)
                {
                    try
                    {
                        // The three pulse count helpers follow the same pattern as
                        // Refresh_Start_Power.
                        int temp = Convert.ToInt32(waveBoard.waves[index_Wave].Pulses_Count.data);
                        this.Dispatcher.Invoke(() =>
                        {
                            if (tb_Pulses_Count.Text != temp.ToString())
                            {
                                tb_Pulses_Count.Text = temp.ToString();
                            }
                        });
                    }
                    catch
                    {

                    }
                }
            }
        }

        private void Refresh_Front_Pulses_Count()
        {
            if (waveBoard != null)
            {
                if (edit == false)
                {
                    try
                    {
                        int temp = Convert.ToInt32(waveBoard.waves[index_Wave].Front_Pulses_Count.data);
                        this.Dispatcher.Invoke(() =>
                        {
                            if (tb_Front_Pulses_Count.Text != temp.ToString())
                            {
                                tb_Front_Pulses_Count.Text = temp.ToString();
                            }
                        });
                    }
                    catch
                    {

                    }
                }
            }
        }

        private void Refresh_Back_Pulses_Count()
        {
            if (waveBoard != null)
            {
                if (edit == false)
                {
                    try
                    {
                        int temp = Convert.ToInt32(waveBoard.waves[index_Wave].Back_Pulses_Count.data);
                        this.Dispatcher.Invoke(() =>
                        {
                            if (tb_Back_Pulses_Count.Text != temp.ToString())
                            {
                                tb_Back_Pulses_Count.Text = temp.ToString();
                            }
                        });
                    }
                    catch
                    {

                    }
                }
            }
        }

        private void Refresh_Welding_Mode()
        {
            if (waveBoard != null)
            {
                if (edit == false)
                {
                    try
                    {
                        // The mode register value is used directly as the combo box index.
                        int temp = Convert.ToInt32(waveBoard.waves[index_Wave].Welding_Mode.data);
                        this.Dispatcher.Invoke(() =>
                        {
                            if (combo_Welding_Mode.SelectedIndex != temp)
                            {
                                combo_Welding_Mode.SelectedIndex = temp;
                            }
                        });
                    }
                    catch
                    {
                        // Unlike the other helpers, a failed conversion clears the selection to -1
                        // instead of leaving the control as it is.
                        this.Dispatcher.Invoke(() =>
                        {
                            if (combo_Welding_Mode.SelectedIndex != -1)
                            {
                                combo_Welding_Mode.SelectedIndex = -1;
                            }
                        });
                    }
                }
            }
        }

        private void Refresh_PointsTime()
        {
            if (waveBoard != null)
            {
                if (edit == false)
                {
                    // The whole loop runs inside one Invoke because FindName and the boxes are
                    // accessed on the UI thread. A slot whose register value cannot be converted
                    // is skipped, and the other slots still update.
                    this.Dispatcher.Invoke(() =>
                    {
                        // Register i-1 maps to box tb_T i; registers without a matching box are
                        // skipped.
                        for (int i = 1; i <= waveBoard.waves[index_Wave].PointsTime.Length; i++)
                        {
                            var temp_T = grid_Points.FindName("tb_T" + i);
                            if (temp_T is TextBox)
                            {
                                TextBox result_Tb_T = temp_T as TextBox;
                                try
                                {
                                    double value_T = Convert.ToDouble(waveBoard.waves[index_Wave].PointsTime[i - 1].data);
                                    if (result_Tb_T.Text != value_T.ToString())
                                    {
                                        result_Tb_T.Text = value_T.ToString();
                                    }
                                }
                                catch
                                {

                                }
                            }
                        }
                    });
                }
            }
        }

        private void Refresh_PointsPower()
        {
            if (waveBoard != null)
            {
                if (edit == false)
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        for (int i = 1; i <= waveBoard.waves[index_Wave].PointsPower.Length; i++)
                        {
                            var temp_P = grid_Points.FindName("tb_P" + i);
                            if (temp_P is TextBox)
                            {
                                TextBox result_Tb_P = temp_P as TextBox;
                                try
                                {
                                    int value_P = Convert.ToInt32(waveBoard.waves[index_Wave].PointsPower[i - 1].data);
                                    if (result_Tb_P.Text != value_P.ToString())
                                    {
                                        result_Tb_P.Text = value_P.ToString();
                                    }
                                }
                                catch
                                {

                                }
                            }
                        }
                    });
                }
            }
        }

        /// <summary>
        /// 重载函数，方便TextBox的使用
        /// </summary>
        private bool? NumericalFormatOK(object sender, double? min, double? max, out double? result)
        {
            // Wrapper for event handlers whose sender is typed as object: it forwards to the
            // TextBox overload, or returns null with a null result when the sender is not a
            // TextBox.
            result = null;
            if (sender is TextBox)
            {
                var temp = sender as TextBox;
                return NumericalFormatOK(temp, min, max, out result);
            }
            return null;
        }

        /// <summary>
        /// 重载函数，方便TextBox的使用
        /// </summary>
        private bool? NumericalFormatOK(object sender, int? min, int? max, out int? result)
        {
            // Int counterpart of the wrapper above, with the same null result for a sender that is
            // not a TextBox.
            result = null;
            if (sender is TextBox)
            {
                var temp = sender as TextBox;
                return NumericalFormatOK(temp, min, max, out result);
            }
            return null;
        }

        /// <summary>
        /// 用于检测输入控件的数据是否为 Double格式 并在规定范围内
        /// </summary>
        private bool? NumericalFormatOK(TextBox tb, double? min, double? max, out double? result)
        {
            // Parses the text as a double and paints the box. A value with min <= value <= max
            // turns it white with normal weight and returns true. An out-of-range value or a null
            // bound turns it red and bold and returns false, keeping the parsed value in result.
            // Unparsable text turns it red and bold and returns null with a null result. With
            // bounds 0..4, "3" gives true, "7" gives false with result 7, and "abc" gives null.
            result = null;
            try
            {
                result = Convert.ToDouble(tb.Text);
                // A missing bound fails every value; this is how the time boxes fail while the
                // release time is unknown.
                if (min == null || max == null)
                {
                    tb.Background = brush_Red;
                    tb.FontWeight = FontWeights.Bold;
                }
                else
                {
                    // Both bounds are inclusive, so a time equal to the release time passes.
                    if (result < min || result > max)
                    {
                        tb.Background = brush_Red;
                        tb.FontWeight = FontWeights.Bold;
                    }
                    else
                    {
                        tb.Background = brush_White;
                        tb.FontWeight = FontWeights.Normal;
                        return true;
                    }
                }
                return false;
            }
            catch
            {
                tb.Background = brush_Red;
                tb.FontWeight = FontWeights.Bold;
                return null;
            }
        }
        /// <summary>
        /// 用于检测输入控件的数据是否为 Int格式 并在规定范围内
        /// </summary>
        private bool? NumericalFormatOK(TextBox tb, int? min, int? max, out int? result)
        {
            // Int variant with the same rules; text with a decimal point such as "12.5" does not
            // parse as an int and returns null.
            result = null;
            try
            {
                result = Convert.ToInt32(tb.Text);
                if (min == null || max == null)
                {
                    tb.Background = brush_Red;
                    tb.FontWeight = FontWeights.Bold;
                }
                else
                {
                    if (result < min || result > max)
                    {
                        tb.Background = brush_Red;
                        tb.FontWeight = FontWeights.Bold;
                    }
                    else
                    {
                        tb.Background = brush_White;
                        tb.FontWeight = FontWeights.Normal;
                        return true;
                    }
                }
                return false;
            }
            catch
            {
                tb.Background = brush_Red;
                tb.FontWeight = FontWeights.Bold;
                return null;
            }
        }
        /// <summary>
        /// 重载函数，方便TextBox的使用
        /// </summary>
        private bool? NumericalFormatOK_Border(object sender, double? min, double? max, out double? result)
        {
            // Wrapper for the parameter-box handlers, with the same forwarding rule as the
            // NumericalFormatOK wrappers.
            result = null;
            if (sender is TextBox)
            {
                var temp = sender as TextBox;
                return NumericalFormatOK_Border(temp, min, max, out result);
            }
            return null;
        }

        /// <summary>
        /// 重载函数，方便TextBox的使用
        /// </summary>
        private bool? NumericalFormatOK_Border(object sender, int? min, int? max, out int? result)
        {
            result = null;
            if (sender is TextBox)
            {
                var temp = sender as TextBox;
                return NumericalFormatOK_Border(temp, min, max, out result);
            }
            return null;
        }

        /// <summary>
        /// 用于检测输入控件的数据是否为 Double格式 并在规定范围内
        /// </summary>
        private bool? NumericalFormatOK_Border(TextBox tb, double? min, double? max, out double? result)
        {
            // Same checks as NumericalFormatOK, but the outcome is shown on BorderBrush: gray for
            // a pass and red otherwise, with background and font left untouched. The gray instance
            // is what NumericalFormatOK_Border(TextBox) later looks for.
            result = null;
            try
            {
                result = Convert.ToDouble(tb.Text);
                if (min == null || max == null)
                {
                    tb.BorderBrush = brush_Red;
                }
                else
                {
                    if (result < min || result > max)
                    {
                        tb.BorderBrush = brush_Red;
                    }
                    else
                    {
                        tb.BorderBrush = brush_Gray;
                        return true;
                    }
                }
                return false;
            }
            catch
            {
                tb.BorderBrush = brush_Red;
                return null;
            }
        }
        /// <summary>
        /// 用于检测输入控件的数据是否为 Int格式 并在规定范围内
        /// </summary>
        private bool? NumericalFormatOK_Border(TextBox tb, int? min, int? max, out int? result)
        {
            // Int border variant, used for frequency, start power and the pulse counts; with
            // bounds 1..65535, "0" and "70000" both give false.
            result = null;
            try
            {
                result = Convert.ToInt32(tb.Text);
                if (min == null || max == null)
                {
                    tb.BorderBrush = brush_Red;
                }
                else
                {
                    if (result < min || result > max)
                    {
                        tb.BorderBrush = brush_Red;
                    }
                    else
                    {
                        tb.BorderBrush = brush_Gray;
                        return true;
                    }
                }
                return false;
            }
            catch
            {
                tb.BorderBrush = brush_Red;
                return null;
            }
        }

        /// <summary>
        /// 判断TextBox是否格式错误
        /// </summary>
        private bool NumericalFormatOK(TextBox tb)
        {
            // Reads the outcome of the last check back from the Background. The comparison is by
            // reference, so only the brush_White instance counts, and a background from any other
            // brush reads as not valid.
            if (tb.Background == brush_White)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 判断Border的TextBox是否格式错误
        /// </summary>
        private bool NumericalFormatOK_Border(TextBox tb)
        {
            // Same read-back for the border variants, which are valid only when BorderBrush is the
            // brush_Gray instance.
            if (tb.BorderBrush == brush_Gray)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// 判断若干个TextBox是否格式错误
        /// </summary>
        private bool NumericalFormatOK(params TextBox[] tbs)
        {
            // True only if every box passes; stops at the first failure, and an empty list passes.
            for (int i = 0; i < tbs.Length; i++)
            {
                if (NumericalFormatOK(tbs[i]) == false)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 判断若干个Border的TextBox是否格式错误
        /// </summary>
        private bool NumericalFormatOK_Border(params TextBox[] tbs)
        {
            // Border counterpart: true only if every box's border is brush_Gray, stopping at the
            // first failure.
            for (int i = 0; i < tbs.Length; i++)
            {
                if (NumericalFormatOK_Border(tbs[i]) == false)
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// 选择波形号事件
        /// </summary>
        private void combo_WaveNo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedIndex is the wave number because the items are 0..31; a cleared selection
            // gives -1, and Refresh then does nothing.
            index_Wave = combo_WaveNo.SelectedIndex;
            Refresh();
        }
        /// <summary>
        /// 频率输入事件
        /// </summary>
        private void tb_Freq_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Exceptions are swallowed so that bad input never escapes the event handler.
            try
            {
                // freq keeps the parsed value even when it is out of range, so the limit below
                // follows any number that parses.
                NumericalFormatOK_Border(sender, 0, 10000, out freq);
                if (freq != null)
                {
                    // For example, 200 Hz gives 1000/200 = 5 ms, and an out-of-range 20000 still
                    // gives 0.05 ms. A frequency of 0 uses the fixed bound instead of dividing.
                    // When the text does not parse, freq is null and the previous limit stays.
                    if (freq.Value > 0)
                    {
                        releasing_Time_Max = 1000.0 / freq.Value;
                    }
                    else
                    {
                        releasing_Time_Max = 429496729.5;
                    }
                }

                // The release time box is revalidated against the limit so that its border
                // reflects the current frequency.
                if (releasing_Time_Max == null)
                {
                    tb_Releasing_Time.ToolTip = null;
                    NumericalFormatOK_Border(tb_Releasing_Time, 0, 429496729.5, out releasing_Time);
                }
                else
                {
                    // The tooltip shows the allowed range, for example "0 - 5" at 200 Hz.
                    tb_Releasing_Time.ToolTip = "0 - " + releasing_Time_Max.Value;
                    NumericalFormatOK_Border(tb_Releasing_Time, 0, releasing_Time_Max.Value, out releasing_Time);
                }
            }
            catch
            {

            }
        }
        /// <summary>
        /// 释放时间输入事件
        /// </summary>
        private void tb_Releasing_Time_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // The release time limit follows the same rule as in btn_Edit_Click.
                if (releasing_Time_Max == null)
                {
                    NumericalFormatOK_Border(sender, 0, 429496729.5, out releasing_Time);
                }
                else
                {
                    NumericalFormatOK_Border(sender, 0, releasing_Time_Max.Value, out releasing_Time);
                }
                // Only a release time that parses changes the chart; out-of-range values still
                // reach this point because the check keeps them in releasing_Time.
                if (releasing_Time != null)
                {
                    // The chart's X-axis maximum follows the release time, and the chart is then
                    // rebuilt from the current point arrays.
                    if (myChart1.Max_X != releasing_Time.Value)
                    {
                        myChart1.Max_X = releasing_Time.Value;
                    }
                    myChart1.InitData(data_Chart_X, data_Chart_Y);

                    // Each time box is revalidated against the new release time; the parsed values
                    // are discarded because data_Chart_X already holds them.
                    double? value_T;
                    NumericalFormatOK(tb_T1, 0.00, releasing_Time, out value_T);
                    NumericalFormatOK(tb_T2, 0.00, releasing_Time, out value_T);
                    NumericalFormatOK(tb_T3, 0.00, releasing_Time, out value_T);
                    NumericalFormatOK(tb_T4, 0.00, releasing_Time, out value_T);
                    NumericalFormatOK(tb_T5, 0.00, releasing_Time, out value_T);
                    NumericalFormatOK(tb_T6, 0.00, releasing_Time, out value_T);
                    NumericalFormatOK(tb_T7, 0.00, releasing_Time, out value_T);
                    NumericalFormatOK(tb_T8, 0.00, releasing_Time, out value_T);
                    NumericalFormatOK(tb_T9, 0.00, releasing_Time, out value_T);
                    NumericalFormatOK(tb_T10, 0.00, releasing_Time, out value_T);

                    // Must run after the revalidation, because that repaints in-range boxes white
                    // and would hide ordering errors.
                    CheckTimeAdd();
                }                  
            }
            catch
            {

            }
        }
        /// <summary>
        /// 起始功率输入事件
        /// </summary>
        private void tb_Start_Power_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // A start power that parses becomes the chart's starting Y level, even when it is
                // outside 0..100.
                NumericalFormatOK_Border(sender, 0, 100, out start_Power);
                if (start_Power != null)
                {
                    myChart1.Start_Y = start_Power.Value;
                    myChart1.InitData(data_Chart_X, data_Chart_Y);
                }
            }
            catch
            {

            }
        }
        /// <summary>
        /// 总脉冲个数输入事件
        /// </summary>
        private void tb_Pulses_Count_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only marks the border and stores the count; the pulse counts do not affect the
            // chart.
            NumericalFormatOK_Border(sender, 1, 65535, out pulses_Count);
        }
        /// <summary>
        /// 前段脉冲个数输入事件
        /// </summary>
        private void tb_Front_Pulses_Count_TextChanged(object sender, TextChangedEventArgs e)
        {
            NumericalFormatOK_Border(sender, 1, 65535, out front_Pulses_Count);
        }
        /// <summary>
        /// 后段脉冲个数输入事件
        /// </summary>
        private void tb_Back_Pulses_Count_TextChanged(object sender, TextChangedEventArgs e)
        {
            NumericalFormatOK_Border(sender, 1, 65535, out back_Pulses_Count);
        }
        /// <summary>
        /// 脉冲缝焊模式变更选择事件
        /// </summary>
        private void combo_Welding_Mode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {            
            // Index 0 locks the three pulse count boxes; any other index, including -1, enables
            // them.
            if (combo_Welding_Mode.SelectedIndex == 0)
            {
                tb_Pulses_Count.IsEnabled = false;
                tb_Front_Pulses_Count.IsEnabled = false;
                tb_Back_Pulses_Count.IsEnabled = false;
            }
            else
            {
                tb_Pulses_Count.IsEnabled = true;
                tb_Front_Pulses_Count.IsEnabled = true;
                tb_Back_Pulses_Count.IsEnabled = true;
            }
        }
        /// <summary>
        /// 波段/功率输入事件
        /// </summary>
        private void Tb_Point_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (sender is TextBox)
            {
                TextBox temp = sender as TextBox;
                // Names take the form tb_T1..tb_T10 or tb_P1..tb_P10, and the number after the
                // prefix minus one is the array slot, so "tb_T10" gives 9.
                if (temp.Name.Contains("tb_T"))
                {
                    int index = Convert.ToInt32(temp.Name.Replace("tb_T", "")) - 1;
                    double? value;
                    // The time range depends on releasing_Time. While it is null the box is
                    // painted red, but its parsed value still updates the chart.
                    NumericalFormatOK(temp, 0.00, releasing_Time, out value);
                    // Unparsable text leaves the slot at its previous value.
                    if (value != null)
                    {
                        data_Chart_X[index] = value.Value;
                        myChart1.InitData(data_Chart_X, data_Chart_Y);
                    }
                    // Runs even when parsing failed, so that the neighbouring boxes are re-marked.
                    CheckTimeAdd();
                }
                else if (temp.Name.Contains("tb_P"))
                {
                    int index = Convert.ToInt32(temp.Name.Replace("tb_P", "")) - 1;
                    int? value;
                    // Power is checked against 0..100; an out-of-range value is painted red but is
                    // still stored in the chart array.
                    NumericalFormatOK(temp, 0, 100, out value);
                    if (value != null)
                    {
                        data_Chart_Y[index] = value.Value;
                        myChart1.InitData(data_Chart_X, data_Chart_Y);
                    }
                }
            }

        }

        /// <summary>
        /// 检查波段时刻变更
        /// </summary>
        private void CheckTimeAdd()
        {
            // Marks ordering errors in the time boxes from data_Chart_X, checking only the points
            // up to the last nonzero slot, the same range that Apply checks.
            int point_end = -1;
            for (int i = 9; i >= 0; i--)
            {
                if (data_Chart_X[i] != 0)
                {
                    point_end = i;
                    break;
                }
            }
            for (int i = 0; i < point_end; i++)
            {
                // Both boxes of a pair must be found by name; otherwise the pair is skipped.
                var temp1 = grid_Points.FindName("tb_T" + (i + 1));
                var temp2 = grid_Points.FindName("tb_T" + (i + 2));
                TextBox tb_t1 = null;
                TextBox tb_t2 = null;
                if (temp1 is TextBox && temp2 is TextBox)
                {
                    tb_t1 = temp1 as TextBox;
                    tb_t2 = temp2 as TextBox;
                }
                if (tb_t1 != null && tb_t2 != null)
                {
                    // A time smaller than its predecessor turns the later box red and bold. With
                    // [1, 5, 3], the pair (5, 3) paints tb_T3.
                    if (data_Chart_X[i + 1] < data_Chart_X[i])
                    {
                        tb_t2.Background = brush_Red;
                        tb_t2.FontWeight = FontWeights.Bold;
                    }
                    else if (data_Chart_X[i + 1] == data_Chart_X[i])
                    {
                        // An equal time copies the earlier box's look, so it reads as invalid when
                        // the earlier box is red and valid when the earlier box passed. An
                        // increasing pair leaves the later box as its own range check painted it.
                        tb_t2.Background = tb_t1.Background;
                        tb_t2.FontWeight = tb_t1.FontWeight;
                    }
                    else
                    {

                    }
                }
            }
        }
    }
}
