/*
 * Lets the user view and edit a wave board's basic settings and watch its live status. Init hands
 * in the board, Read asks the board to fetch each value, and Refresh copies what the board's
 * baseInfo and waves now hold into the combos, text boxes, labels and chart. Refresh and its
 * helpers push every control change through Dispatcher.Invoke, so they can be driven from a thread
 * other than the UI thread. Parameter fields stay disabled except while an edit is open, and the
 * refresh helpers only overwrite disabled fields, so a value being typed is not replaced. Edits
 * and control actions go back to the board through its Write_ methods, mostly only when the
 * board's last known value differs.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WaveBoard_Lib;

namespace WaveSetting
{
    /// <summary>
    /// UI_BaseInfo.xaml 的交互逻辑
    /// </summary>
    public partial class UI_BaseInfo : UserControl
    {
        /// <summary>
        /// Board whose baseInfo and waves feed every refresh. It is null until Init is called, and
        /// each handler and refresh helper does nothing while it is null.
        /// </summary>
        WaveBoard waveBoard;
        /// <summary>
        /// Makes Read request the wave table through Read_WaveInfo only on its first call with a
        /// board; later calls fetch just the base values.
        /// </summary>
        bool first = true;
        /// <summary>
        /// Last control mode copied from the board: 1 is internal and 0 is external, matching the
        /// two mode click handlers. Starting at -1 means the first successful Refresh_Ctrl_Mode
        /// sees a change and sets up the radios and enabled states. btn_OK_Click also reads it to
        /// decide whether the wave number may be edited.
        /// </summary>
        int index_Ctrl_Mode = -1;

        #region 图表
        /// <summary>
        /// Ten time/power points of the selected wave, handed to myChart1.InitData.
        /// Refresh_Wave_Shape overwrites them in place, or swaps in fresh zero arrays when no wave
        /// is selected.
        /// </summary>
        double[] data_Chart_X = new double[10];
        double[] data_Chart_Y = new double[10];
        #endregion

        #region 构造

        public UI_BaseInfo()
        {
            InitializeComponent();

            //波形号
            int i = 0;
            // Items 0 to 31 are added in order, so the combo's SelectedIndex equals the wave
            // number itself. btn_OK_Click and Refresh_Wave_Number rely on that when they compare
            // and write it.
            for (i = 0; i < 32; i++)
            {
                combo_WaveNo.Items.Add(i);
            }

            // Applies the current language once at construction; RefreshLanguage can be called
            // again after MainWindow.isEnglish changes.
            RefreshLanguage();
        }

        /// <summary>
        /// Must run before Read, Refresh or any button has an effect, since they all skip their
        /// work while no board is set.
        /// </summary>
        public void Init(WaveBoard board)
        {
            waveBoard = board;
        }

        #region 转到英文模式

        /// <summary>
        /// Rewrites every caption from the static MainWindow.isEnglish flag. It also resets btn_OK
        /// to its Modify label, which btn_OK_Click reads as its mode. Calling it while an edit is
        /// open therefore makes the next click reopen the edit instead of applying it.
        /// </summary>
        public void RefreshLanguage()
        {
            // Any exception while setting captions is swallowed, so captions after the failing one
            // keep their previous text.
            try
            {
                if (MainWindow.isEnglish)
                {
                    //GroupBox
                    group_Parameter.Header = "Parameter";
                    group_State.Header = "State";
                    group_Control.Header = "Control";

                    //参数
                    lb_WaveNo.Content = "Wave No：";
                    lb_Power_Max.Content = "Maximum Power：";
                    lb_Power_Hold.Content = "Start power Hold：";
                    item_Zero.Content = "Zero";
                    item_Hold.Content = "Hold";
                    btn_Cancel.Content = "Cancel";
                    btn_OK.Content = "Modify";

                    //状态
                    lb_Work_Mode.Content = "Working Status：";
                    lb_Work_State.Content = "Trigger Node：";
                    lb_Trigger_Time_Header.Content = "Trigger Timing：";
                    lb_Trigger_Count_Header.Content = "Trigger Count：";
                    
                    item_Output_Not.Content = "No Output";
                    item_Output_Continuous.Content = "Continuous";
                    item_Output_Pulsed.Content = "Pulsed";
                    item_Output_Manual.Content = "Manual";
                    item_Node0.Content = "Not";
                    item_Node1.Content = "Node 1";
                    item_Node2.Content = "Node 2";
                    item_Node3.Content = "Node 3";
                    item_Node4.Content = "Node 4";
                    item_Node5.Content = "Node 5";
                    item_Node6.Content = "Node 6";
                    item_Node7.Content = "Node 7";
                    item_Node8.Content = "Node 8";
                    item_Node9.Content = "Node 9";
                    item_Node10.Content = "Node 10";
                    
                    //控制
                    radio_Ctrl_Mode_Outer.Content = "Auto";
                    radio_Ctrl_Mode_Inter.Content = "Manu";
                    lb_Manual_Time.Content = "Manual Output Time：";
                    btn_Manual.Content = "Manual Output";
                }
                else
                {
                    //GroupBox
                    group_Parameter.Header = "参数";
                    group_State.Header = "状态";
                    group_Control.Header = "控制";

                    //参数
                    lb_WaveNo.Content = "出光波形：";
                    lb_Power_Max.Content = "最大功率：";
                    lb_Power_Hold.Content = "起始功率维持：";
                    item_Zero.Content = "不维持";
                    item_Hold.Content = "维持";
                    btn_Cancel.Content = "取消";
                    btn_OK.Content = "修改";

                    //状态
                    lb_Work_Mode.Content = "工作状态：";
                    lb_Work_State.Content = "触发节点：";
                    lb_Trigger_Time_Header.Content = "触发计时：";
                    lb_Trigger_Count_Header.Content = "触发次数：";

                    item_Output_Not.Content = "未出光";
                    item_Output_Continuous.Content = "连续出光";
                    item_Output_Pulsed.Content = "脉冲出光";
                    item_Output_Manual.Content = "手动出光";
                    item_Node0.Content = "未触发";
                    item_Node1.Content = "节点1";
                    item_Node2.Content = "节点2";
                    item_Node3.Content = "节点3";
                    item_Node4.Content = "节点4";
                    item_Node5.Content = "节点5";
                    item_Node6.Content = "节点6";
                    item_Node7.Content = "节点7";
                    item_Node8.Content = "节点8";
                    item_Node9.Content = "节点9";
                    item_Node10.Content = "节点10";

                    //控制
                    radio_Ctrl_Mode_Outer.Content = "外控";
                    radio_Ctrl_Mode_Inter.Content = "内控";
                    lb_Manual_Time.Content = "手动出光时间：";
                    btn_Manual.Content = "手动出光";
                }
            }
            catch
            { }
        }

        #endregion
        #endregion

        #region 事件

        /// <summary>
        /// A two-state toggle keyed on btn_OK's own text. While the button reads Modify, a click
        /// opens the edit by enabling the fields and showing Cancel. While it reads Apply, a click
        /// validates the inputs, writes the changed values to the board and locks the fields again.
        /// </summary>
        private void btn_OK_Click(object sender, RoutedEventArgs e)
        {
            // Both language forms of the Apply label are tested, since which one is shown depends
            // on MainWindow.isEnglish.
            if (btn_OK.Content.ToString() == "应用" || btn_OK.Content.ToString() == "Apply")
            {
                // Validation stops at the first problem with a message and leaves the edit open,
                // so the user can correct it and click Apply again.
                if (combo_WaveNo.SelectedIndex < 0)
                {
                    if (MainWindow.isEnglish)
                        MessageBox.Show("Please select the waveform number!");
                    else
                        MessageBox.Show("请选择出光波形！");
                    return;
                }

                int power_MAX = 0;
                try
                {
                    // Convert.ToInt32 throws on text such as "12.5", "abc" or an empty box, which
                    // lands in the catch below; "500" gives 500.
                    power_MAX = Convert.ToInt32(tb_Power_Max.Text);
                }
                catch
                {
                    if (MainWindow.isEnglish)
                        MessageBox.Show("Maximum power input format error!");
                    else
                        MessageBox.Show("最大功率输入格式错误！");
                    tb_Power_Max.Focus();
                    return;
                }

                if (combo_Power_Hold.SelectedIndex < 0)
                {
                    if (MainWindow.isEnglish)
                        MessageBox.Show("Please select whether the starting power is hold!");
                    else
                        MessageBox.Show("请选择起始功率是否维持！");
                    return;
                }

                #region 写入

                // With no board, the validated values are discarded, but the edit still closes
                // below.
                if (waveBoard != null)
                {
                    bool flag = false;

                    //波形号
                    if (true)
                    {
                        // Each block writes only when the value differs from the board's last read
                        // value. If that value cannot be converted, flag stays false and the write
                        // happens anyway. For example, board Wave_Number "3" with index 3 selected
                        // sends nothing, while index 5 sends Write_Wave_Number(5).
                        flag = false;
                        try
                        {
                            int num = Convert.ToInt32(waveBoard.baseInfo.Wave_Number.data);
                            if (combo_WaveNo.SelectedIndex == num)
                                flag = true;
                        }
                        catch
                        { }
                        if (!flag)
                        {
                            waveBoard.Write_Wave_Number(combo_WaveNo.SelectedIndex);
                        }
                    }

                    //最大功率
                    if (true)
                    {
                        flag = false;
                        try
                        {
                            // If the board reports 500 and the box holds 500, nothing is written;
                            // if the box holds 600, Write_Full_Power(600) is sent.
                            int num = Convert.ToInt32(waveBoard.baseInfo.Full_Power.data);
                            if (power_MAX == num)
                                flag = true;
                        }
                        catch
                        { }
                        if (!flag)
                        {
                            waveBoard.Write_Full_Power(power_MAX);
                        }
                    }

                    //起始功率维持
                    if (true)
                    {
                        flag = false;
                        try
                        {
                            // Compared as a combo index, so the combo's item order must match the
                            // board's Power_Hold numbering.
                            int num = Convert.ToInt32(waveBoard.baseInfo.Power_Hold.data);
                            if (combo_Power_Hold.SelectedIndex == num)
                                flag = true;
                        }
                        catch { }
                        if (!flag)
                        {
                            waveBoard.Write_Power_Hold(combo_Power_Hold.SelectedIndex);
                        }
                    }
                }

                #endregion

                // Disabling the fields hands them back to the refresh helpers, which only
                // overwrite disabled fields, so from the next Refresh they show the board's
                // reported values again.
                combo_WaveNo.IsEnabled = false;
                tb_Power_Max.IsEnabled = false;
                combo_Power_Hold.IsEnabled = false;
                if (MainWindow.isEnglish)
                    btn_OK.Content = "Modify";
                else
                    btn_OK.Content = "修改";
                // Hidden Cancel also tells Refresh_Ctrl_Mode that no edit is open.
                btn_Cancel.Visibility = Visibility.Hidden;
            }
            else
            {
                // The wave number becomes editable only while index_Ctrl_Mode is 1; in any other
                // mode it stays locked and keeps following the board. Refresh_Ctrl_Mode switches
                // it if the mode changes while the edit is open.
                if (index_Ctrl_Mode == 1)
                    combo_WaveNo.IsEnabled = true;//当前为内控模式，才允许设置波形号
                tb_Power_Max.IsEnabled = true;
                combo_Power_Hold.IsEnabled = true;
                if (MainWindow.isEnglish)
                    btn_OK.Content = "Apply";
                else
                    btn_OK.Content = "应用";
                // Visible Cancel marks the edit as open for Refresh_Ctrl_Mode.
                btn_Cancel.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Closes the edit without writing. It locks the fields and restores the Modify label, then
        /// reloads the three fields from the board's last values at once rather than waiting for
        /// the next Refresh.
        /// </summary>
        private void btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            combo_WaveNo.IsEnabled = false;
            tb_Power_Max.IsEnabled = false;
            combo_Power_Hold.IsEnabled = false;
            if (MainWindow.isEnglish)
                btn_OK.Content = "Modify";
            else
                btn_OK.Content = "修改";
            btn_Cancel.Visibility = Visibility.Hidden;

            // These run after the fields are disabled, because each of these helpers skips a field
            // that is still enabled.
            Refresh_Wave_Number();
            Refresh_Full_Power();
            Refresh_Power_Hold();
        }

        /// <summary>
        /// A left mouse press here sends the trigger count reset straight to the board, with no
        /// confirmation and no comparison.
        /// </summary>
        private void tb_Clear_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (waveBoard != null)
            {
                waveBoard.Write_Trigger_Count_Clear();
            }
        }

        /// <summary>
        /// Requests external control (mode 0) only if the board's last read mode isn't already 0;
        /// an unreadable mode also sends the request. The radio and opacities change later, when
        /// Refresh_Ctrl_Mode sees the new mode.
        /// </summary>
        private void btn_Ctrl_Mode_Outer_Click(object sender, RoutedEventArgs e)
        {
            if (waveBoard != null)
            {
                bool flag = false;
                try
                {
                    int num = Convert.ToInt32(waveBoard.baseInfo.Ctrl_Mode.data);
                    if (num == 0)
                        flag = true;
                }
                catch
                { }
                if (!flag)
                {
                    waveBoard.Write_Ctrl_Mode_Outer();
                }
            }
        }

        /// <summary>
        /// Same pattern for internal control, mode 1.
        /// </summary>
        private void btn_Ctrl_Mode_Inter_Click(object sender, RoutedEventArgs e)
        {
            if (waveBoard != null)
            {
                bool flag = false;
                try
                {
                    int num = Convert.ToInt32(waveBoard.baseInfo.Ctrl_Mode.data);
                    if (num == 1)
                        flag = true;
                }
                catch
                { }
                if (!flag)
                {
                    waveBoard.Write_Ctrl_Mode_Inner();
                }
            }
        }

        /// <summary>
        /// Commits the manual output time when the box loses focus; the KeyDown handler below does
        /// the same on Return, and other keys just edit the text.
        /// </summary>
        private void tb_Manual_Time_LostFocus(object sender, RoutedEventArgs e)
        {
            tb_Manual_Time_Enter();
        }

        private void tb_Manual_Time_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                tb_Manual_Time_Enter();
            }
        }

        /// <summary>
        /// Parses the box as an integer and writes it only if it differs from the board's
        /// Manual_Time. Text that fails to parse, such as "1.5" or a blank box, is ignored without
        /// a message. It stays in the box until Refresh_Manual_Time replaces it once the box is
        /// unfocused.
        /// </summary>
        private void tb_Manual_Time_Enter()
        {
            try
            {
                int value = Convert.ToInt32(tb_Manual_Time.Text);
                if (waveBoard != null)
                {
                    bool flag = false;
                    try
                    {
                        int num = Convert.ToInt32(waveBoard.baseInfo.Manual_Time.data);
                        if (value == num)
                            flag = true;
                    }
                    catch
                    { }
                    if (!flag)
                    {
                        waveBoard.Write_Manual_Time(value);
                    }
                }
            }
            catch { }
            // Moving focus off the box lets Refresh_Manual_Time, which skips a focused box, resume
            // showing the board's value.
            btn_Manual.Focus();
        }

        /// <summary>
        /// Puts the board into its manual test work mode. The button is enabled only in internal
        /// mode, by Refresh_Ctrl_Mode.
        /// </summary>
        private void btn_Manual_Click(object sender, RoutedEventArgs e)
        {
            if (waveBoard != null)
            {
                waveBoard.Write_Work_Mode_ManualTest();
            }
        }

        #endregion

        #region 读取和刷新
        
        /// <summary>
        /// Asks the board to fetch each base value. It updates no controls itself; the results
        /// reach the screen only when Refresh later reads baseInfo.
        /// </summary>
        public void Read()
        {
            if (waveBoard != null)
            {
                //工作状态
                waveBoard.Read_Work_Mode();
                //工作节点
                waveBoard.Read_Work_State();
                //波形号
                waveBoard.Read_Wave_Number();
                //触发时间
                waveBoard.Read_Trigger_Time();
                //触发次数
                waveBoard.Read_Trigger_Count();
                //手动出光时间
                waveBoard.Read_Manual_Time();
                //最大功率
                waveBoard.Read_Full_Power();
                //起始功率维持
                waveBoard.Read_Power_Hold();
                //控制模式
                waveBoard.Read_Ctrl_Mode();
                //波形参数
                if (first)
                {
                    // The wave table is fetched once per control instance, and Refresh_Wave_Shape
                    // keeps drawing from waves afterwards without reading it again.
                    waveBoard.Read_WaveInfo();
                    first = false;
                }
            }
        }
        /// <summary>
        /// Pushes the board's current values into the controls. Wave number runs before wave shape
        /// so the chart is drawn for the freshly selected wave.
        /// </summary>
        public void Refresh()
        {
            //工作状态
            Refresh_Work_Mode();
            //工作节点
            Refresh_Work_State();
            //波形参数
            Refresh_Wave_Number();
            // Changing the combo selection in Refresh_Wave_Number also raises
            // combo_WaveNo_SelectionChanged, so the chart may be redrawn twice in one Refresh.
            Refresh_Wave_Shape();
            //触发时间
            Refresh_Trigger_Time();
            //触发次数
            Refresh_Trigger_Count();
            //手动出光时间
            Refresh_Manual_Time();
            //最大功率
            Refresh_Full_Power();
            //起始功率
            Refresh_Power_Hold();
            //控制模式
            Refresh_Ctrl_Mode();
        }

        #region 本机参数

        //激光模式
        private void Refresh_Work_Mode()
        {
            // Converts before the dispatcher call, so an unreadable value takes the catch and
            // clears the selection to -1; otherwise the board's number is used directly as the
            // combo position.
            if (waveBoard != null)
            {
                try
                {
                    int index = Convert.ToInt32(waveBoard.baseInfo.Work_Mode.data);
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        if (combo_Work_Mode.SelectedIndex != index)
                            combo_Work_Mode.SelectedIndex = index;
                    }));
                }
                catch
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        if (combo_Work_Mode.SelectedIndex != -1)
                            combo_Work_Mode.SelectedIndex = -1;
                    }));
                }
            }
        }

        //工作节点
        private void Refresh_Work_State()
        {
            // Same scheme for the trigger node: the board's number is the combo index, and a
            // failed conversion clears the selection.
            if (waveBoard != null)
            {
                try
                {
                    int index = Convert.ToInt32(waveBoard.baseInfo.Work_State.data);
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        if (combo_Work_State.SelectedIndex != index)
                            combo_Work_State.SelectedIndex = index;
                    }));
                }
                catch
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        if (combo_Work_State.SelectedIndex != -1)
                            combo_Work_State.SelectedIndex = -1;
                    }));
                }
            }
        }

        private void Refresh_Real_Power()
        {
            if (waveBoard != null)
            {
                try
                {
                    //电源当前功率
                    int num = Convert.ToInt32(waveBoard.baseInfo.Real_Power.data);

                    this.Dispatcher.Invoke(new Action(() =>
                    {
                    }));
                }
                catch
                {
                }
            }
        }

        private void Refresh_Version()
        {
            if (waveBoard != null)
            {
                try
                {
                    //版本号
                    double version = Convert.ToDouble(waveBoard.baseInfo.Version.data);

                    this.Dispatcher.Invoke(new Action(() =>
                    {
                    }));
                }
                catch
                {
                }
            }
        }

        #endregion

        #region 波形参数

        /// <summary>
        /// All of this runs on the UI thread because it checks IsEnabled. While an open edit has
        /// the combo enabled, the board's value is not applied.
        /// </summary>
        private void Refresh_Wave_Number()
        {
            if (waveBoard != null)
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    if (!combo_WaveNo.IsEnabled)
                    {
                        try
                        {
                            int num = Convert.ToInt32(waveBoard.baseInfo.Wave_Number.data);
                            if (combo_WaveNo.SelectedIndex != num)
                                combo_WaveNo.SelectedIndex = num;
                        }
                        catch
                        { }
                    }
                }));
            }
        }

        /// <summary>
        /// Redraws myChart1 for the selected wave. It reads the wave's start power and ten
        /// time/power points, sets the X range from the wave's releasing time, then calls InitData.
        /// Exceptions from the point conversions leave this method; combo_WaveNo_SelectionChanged
        /// wraps its call in a try.
        /// </summary>
        private void Refresh_Wave_Shape()
        {
            if (waveBoard != null)
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    int index = combo_WaveNo.SelectedIndex;
                    if (index >= 0)
                    {
                        //起始功率
                        double startPower = Convert.ToDouble(waveBoard.waves[index].Start_Power.data);
                        myChart1.Start_Y = startPower;

                        int i = 0;
                        for (i = 0; i < 10; i++)
                        {
                            double time = Convert.ToDouble(waveBoard.waves[index].PointsTime[i].data);
                            double power = Convert.ToDouble(waveBoard.waves[index].PointsPower[i].data);
                            data_Chart_X[i] = time;
                            data_Chart_Y[i] = power;
                        }
                    }
                    else
                    {
                        // With no selection, fresh zeroed arrays give a flat chart, while Start_Y
                        // keeps its previous value.
                        data_Chart_X = new double[10];
                        data_Chart_Y = new double[10];
                    }

                    // With no selection, index is -1, so waves[-1] throws and Max_X stays as it
                    // was.
                    try
                    {
                        //电源所选波形对应的放电时间
                        double time = Convert.ToDouble(waveBoard.waves[index].Releasing_Time.data);
                        // Max_X is assigned only when it changes, avoiding a needless set on each
                        // refresh.
                        if (myChart1.Max_X != time)
                        {
                            myChart1.Max_X = time;
                        }
                    }
                    catch
                    { }

                    myChart1.InitData(data_Chart_X, data_Chart_Y);
                }));
            }
        }
        
        private void Refresh_Input_State()
        {
            if (waveBoard != null)
            {
                try
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                    }));
                }
                catch
                { }
            }
        }

        private void Refresh_Output_State()
        {
            if (waveBoard != null)
            {
                try
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                    }));
                }
                catch
                { }
            }
        }

        #endregion

        #region 控制

        private void Refresh_Trigger_Time()
        {
            if (waveBoard != null)
            {
                try
                {
                    double num = Convert.ToDouble(waveBoard.baseInfo.Trigger_Time.data);
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        // Comparing string forms skips reassigning Content with an equal value on
                        // each refresh; the label then holds the double itself.
                        if (lb_Trigger_Time.Content.ToString() != num.ToString())
                            lb_Trigger_Time.Content = num;
                    }));
                }
                catch
                { }
            }
        }

        private void Refresh_Trigger_Count()
        {
            if (waveBoard != null)
            {
                try
                {
                    int num = Convert.ToInt32(waveBoard.baseInfo.Trigger_Count.data);
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        // Same change check for the trigger count label.
                        if (lb_Trigger_Count.Content.ToString() != num.ToString())
                            lb_Trigger_Count.Content = num;
                    }));
                }
                catch
                { }
            }
        }

        /// <summary>
        /// Leaves the box alone while it has focus, so typing is not overwritten before
        /// tb_Manual_Time_Enter commits it.
        /// </summary>
        private void Refresh_Manual_Time()
        {
            if (waveBoard != null)
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    if (!tb_Manual_Time.IsFocused)
                    {
                        try
                        {
                            int num = Convert.ToInt32(waveBoard.baseInfo.Manual_Time.data);
                            if (tb_Manual_Time.Text != num.ToString())
                                tb_Manual_Time.Text = num.ToString();
                        }
                        catch
                        { }
                    }
                }));
            }
        }

        #endregion

        #region 参数

        /// <summary>
        /// Updates the maximum power box only while it is disabled, which is whenever no edit is
        /// open.
        /// </summary>
        private void Refresh_Full_Power()
        {
            if (waveBoard != null)
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    if (!tb_Power_Max.IsEnabled)
                    {
                        try
                        {
                            int num = Convert.ToInt32(waveBoard.baseInfo.Full_Power.data);
                            if (tb_Power_Max.Text != num.ToString())
                                tb_Power_Max.Text = num.ToString();
                        }
                        catch
                        { }
                    }
                }));
            }
        }

        /// <summary>
        /// Same rule for the hold combo; an unreadable board value clears the selection to -1.
        /// </summary>
        private void Refresh_Power_Hold()
        {
            if (waveBoard != null)
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    if (!combo_Power_Hold.IsEnabled)
                    {
                        try
                        {
                            int num = Convert.ToInt32(waveBoard.baseInfo.Power_Hold.data);
                            if (combo_Power_Hold.SelectedIndex != num)
                                combo_Power_Hold.SelectedIndex = num;
                        }
                        catch
                        {
                            if (combo_Power_Hold.SelectedIndex != -1)
                                combo_Power_Hold.SelectedIndex = -1;
                        }
                    }
                }));
            }
        }

        /// <summary>
        /// Acts only when the board's mode differs from index_Ctrl_Mode, so the radios and enabled
        /// states are rebuilt once per change. Mode 1 checks internal, brightens its button and
        /// enables manual time and manual output. Any other value checks external and disables
        /// them. The field is set before the UI call and the lambda reads the field, so it applies
        /// the newest mode.
        /// </summary>
        private void Refresh_Ctrl_Mode()
        {
            if (waveBoard != null)
            {
                try
                {
                    int num = Convert.ToInt32(waveBoard.baseInfo.Ctrl_Mode.data);
                    if (index_Ctrl_Mode != num)
                    {
                        index_Ctrl_Mode = num;
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            if (index_Ctrl_Mode == 1)
                            {
                                radio_Ctrl_Mode_Inter.IsChecked = true;
                                btn_Ctrl_Mode_Inter.Opacity = 1;
                                radio_Ctrl_Mode_Outer.IsChecked = false;
                                btn_Ctrl_Mode_Outer.Opacity = 0.4;
                                tb_Manual_Time.IsEnabled = true;
                                btn_Manual.IsEnabled = true;
                                // A visible Cancel means an edit is open, so the wave number combo
                                // follows the mode at once: editable in internal mode, and locked
                                // again in the branch below.
                                if (btn_Cancel.Visibility == Visibility.Visible)
                                {
                                    combo_WaveNo.IsEnabled = true;
                                }
                            }
                            else
                            {
                                radio_Ctrl_Mode_Inter.IsChecked = false;
                                btn_Ctrl_Mode_Inter.Opacity = 0.4;
                                radio_Ctrl_Mode_Outer.IsChecked = true;
                                btn_Ctrl_Mode_Outer.Opacity = 1;
                                tb_Manual_Time.IsEnabled = false;
                                btn_Manual.IsEnabled = false;
                                if (btn_Cancel.Visibility == Visibility.Visible)
                                {
                                    combo_WaveNo.IsEnabled = false;
                                }
                            }
                        }));
                    }
                }
                catch
                { }
            }
        }
        #endregion
        
        #endregion

        /// <summary>
        /// Keeps the chart in step with a new wave number, whether the user chose it or
        /// Refresh_Wave_Number set it. Failures are ignored so the selection still changes.
        /// </summary>
        private void combo_WaveNo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                Refresh_Wave_Shape();
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Hover effect for the two mode buttons: an unchecked button's opacity rises from 0.4 to 1
        /// on enter, and the leave handler returns it to 0.4. A checked one keeps the opacity that
        /// Refresh_Ctrl_Mode gave it.
        /// </summary>
        private void btn_Ctrl_Mode_MouseEnter(object sender, MouseEventArgs e)
        {
            if (sender is Button)
            {
                Button btn = sender as Button;
                if (btn.Content is RadioButton)
                {
                    RadioButton radio = btn.Content as RadioButton;
                    if (radio.IsChecked != true)
                    {
                        btn.Opacity = 1;
                    }
                }
            }
        }

        private void btn_Ctrl_Mode_MouseLeave(object sender, MouseEventArgs e)
        {
            if (sender is Button)
            {
                Button btn = sender as Button;
                if (btn.Content is RadioButton)
                {
                    RadioButton radio = btn.Content as RadioButton;
                    if (radio.IsChecked != true)
                    {
                        btn.Opacity = 0.4;
                    }
                }
            }
        }
    }
}
