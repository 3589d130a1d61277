/*
 * Lets the user connect to a laser waveform board over a serial port or an IP address, then shows
 * the main tabs and keeps them updated. Window_Loaded creates the background worker, fills the COM
 * list and restores the last typed IP. A successful btn_Connect_Click creates one WaveBoard,
 * passes it to both child UI controls and starts a 500 ms timer. Each timer tick starts the worker
 * if it is idle: DoWork reads from the board, and RunWorkerCompleted pushes the values to the
 * status LED, the version label and the child controls. The network helpers check the typed IP,
 * compare it with the computer's or a chosen adapter's segment, and can re-address that adapter
 * through TCP_Helper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Timers;
using System.ComponentModel;
using WaveBoard_Lib;
using System.IO.Ports;

namespace WaveSetting
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        #region< 界面成员 >
        /// <summary>
        /// Selected UI language: true picks the English texts and false the Chinese ones in every
        /// two-language branch of this window. It is set only by the two radio handlers, and each
        /// of them then calls RefreshLanguage.
        /// </summary>
        public static bool isEnglish = true;
        /// <summary>
        /// Stays null until a connect attempt creates it. The worker and refresh methods test it
        /// for null, so they do nothing before the first connect.
        /// </summary>
        private WaveBoard_Lib.WaveBoard waveBoard = null;
        /// <summary>
        /// Interval of 500 ms. AutoReset keeps its default of true, so Elapsed fires repeatedly on
        /// a thread-pool thread once Start is called after a successful connection.
        /// </summary>
        private System.Timers.Timer timer_Fast = new System.Timers.Timer(500);
        public MainWindow()
        {
            InitializeComponent();
            RefreshLanguage();
        }

        private void radio_English_Checked(object sender, RoutedEventArgs e)
        {
            isEnglish = true;
            RefreshLanguage();
        }
        private void radio_Chinese_Checked(object sender, RoutedEventArgs e)
        {
            isEnglish = false;
            RefreshLanguage();
        }

        /// <summary>
        /// When true, the title gets a "(Demo)" suffix and Connect goes through Demo_Connect_Click,
        /// which skips the connection test.
        /// </summary>
        private bool isDemo = false;
        /// <summary>
        /// 刷新界面显示的语言版本
        /// </summary>
        private void RefreshLanguage()
        {
            try
            {
                // The child controls are refreshed first, so their texts change even if a later
                // step in this window throws.
                myUI_BaseInfo1.RefreshLanguage();
                myUI_Wave1.RefreshLanguage();

                if (isEnglish)
                {
                    // Title and lb_Title are always reassigned before the version suffix is
                    // appended below. Because of this, repeated language switches never stack
                    // suffixes.
                    this.Title = "  Laser waveform control application";
                    this.lb_Title.Content = "Laser waveform control application";
                    if (this.isDemo)
                    {
                        this.Title = "  Laser waveform control application (Demo)";
                        this.lb_Title.Content = "Laser waveform control application (Demo)";
                    }
                    this.tab_Main.Header = "Homepage";
                    this.tab_Edit.Header = "Waveform Editing";
                    this.lb_Version_Header.Content = "Software Version：";
                    this.lb_COM_Header.Content = "Communication：";
                    this.lb_COM.Content = "Not";

                    this.group_COM.Header = " Select COM port ";
                    this.btn_Connect.Content = "Connect";
                }
                else
                {
                    this.Title = "  激光器波形控制软件";
                    this.lb_Title.Content = "激光器波形控制软件";
                    if (this.isDemo)
                    {
                        this.Title = "  激光器波形控制软件（Demo）";
                        this.lb_Title.Content = "激光器波形控制软件（Demo）";
                    }
                    this.tab_Main.Header = "主页";
                    this.tab_Edit.Header = "波形编辑";
                    this.lb_Version_Header.Content = "软件版本：";
                    this.lb_COM_Header.Content = "通信状态：";
                    this.lb_COM.Content = "无";

                    this.group_COM.Header = " 选择 COM 口 ";
                    this.btn_Connect.Content = "连接";
                }

                string version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
                string modifytime = (System.IO.File.GetLastWriteTime(this.GetType().Assembly.Location).ToString("yyyy/ MM/ dd"));
                this.Title += "  -  " + version + "（ " + modifytime + " ）";
            }
            catch
            { }
        }

        /// <summary>
        /// Keeps the manually entered IP between runs. SaveManuIP stores it after a valid connect,
        /// and GetManuIP reads it back on load.
        /// </summary>
        private MyConfig myConfig = new MyConfig();
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The worker must exist before the timer can start it. timer_Fast_Elapsed checks it
            // for null only as a guard.
            InitializeBackgoundWorker();
            UpdateCOM();
            this.tb_IP.Text = myConfig.GetManuIP();
            // Setting index 0 raises combo_Way_SelectionChanged, so the window starts in serial
            // mode with the COM list visible and the IP box hidden.
            this.combo_Way.SelectedIndex = 0;
        }

        private void combo_COM_DropDownOpened(object sender, EventArgs e)
        {
            // Re-scans the ports each time the list opens, so adapters plugged in after start-up
            // appear without a restart.
            UpdateCOM();
        }

        /// <summary>
        /// Merges the current port list into the existing items instead of rebuilding them, so the
        /// user's selection survives a re-scan. Example: items [COM1, COM3] with COM3 selected and
        /// ports [COM3, COM4] give items [COM3, COM4] with COM3 still selected, now at index 0.
        /// </summary>
        private void UpdateCOM()
        {
            List<string> portNames = WaveBoard_Lib.ALG.Get_Available_PortNames();
            // A null or empty port list clears everything and leaves no selection.
            // btn_Connect_Click then refuses to connect in serial mode.
            if (portNames == null || portNames.Count() <= 0)
            {
                this.combo_COM.SelectedIndex = -1;
                this.combo_COM.Items.Clear();
                return;
            }
            object selectedItem = this.combo_COM.SelectedItem;
            // Runs backwards so RemoveAt does not shift the indices of items that have not been
            // checked yet.
            for (int i = this.combo_COM.Items.Count - 1; i >= 0; --i)
            {
                if (!portNames.Contains(this.combo_COM.Items[i] as string))
                {
                    this.combo_COM.Items.RemoveAt(i);
                }
            }
            foreach (string portName in portNames)
            {
                if (!this.combo_COM.Items.Contains(portName))
                {
                    this.combo_COM.Items.Add(portName);
                }
            }
            // With no earlier selection, or if the selected port disappeared, the first item is
            // selected. The list is known to be non-empty at this point.
            if (selectedItem == null)
            {
                this.combo_COM.SelectedIndex = 0;
                return;
            }
            int index = this.combo_COM.Items.IndexOf(selectedItem);
            if (index == -1)
            {
                this.combo_COM.SelectedIndex = 0;
                return;
            }
            this.combo_COM.SelectedIndex = index;
        }

        /// <summary>
        /// Index 0 means serial and index 1 means IP. Any other index leaves both controls as they
        /// were.
        /// </summary>
        private void combo_Way_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (this.combo_Way.SelectedIndex == 0)
                {
                    this.combo_COM.Visibility = System.Windows.Visibility.Visible;
                    this.tb_IP.Visibility = System.Windows.Visibility.Hidden;
                }
                else if (this.combo_Way.SelectedIndex == 1)
                {
                    this.combo_COM.Visibility = System.Windows.Visibility.Hidden;
                    this.tb_IP.Visibility = System.Windows.Visibility.Visible;
                }
            }
            catch { }
        }

        private void btn_Connect_Click(object sender, RoutedEventArgs e)
        {
            // Demo mode returns early, before the IP check and the COM selection check.
            if (isDemo)
            {
                Demo_Connect_Click();
                return;
            }
            string failMsg = null;

            // IP mode: the typed address must pass Detection_InputIP, which checks its format and
            // that some network exists. Only then is it saved for the next start.
            if (this.combo_Way.SelectedIndex == 1)
            {
                bool isManu = false;
                if (this.Detection_InputIP())
                {
                    isManu = true;
                    //记录一个手输的IP，供取出
                    this.myConfig.SaveManuIP(this.tb_IP.Text);
                }
                //非手输IP时，认为连接失败
                if (!isManu)
                {
                    return;
                }
            }
            else
            {
                // Serial mode needs a selected port. Both early returns happen before the cursor
                // changes, so no cursor reset is needed on those paths.
                if (this.combo_COM.SelectedIndex == -1)
                {
                    if (isEnglish)
                    {
                        System.Windows.MessageBox.Show("Please select a serial port！");
                    }
                    else
                    {
                        System.Windows.MessageBox.Show("请选择串口！");
                    }
                    return;
                }
            }

            this.Cursor = System.Windows.Input.Cursors.AppStarting;

            // Each click creates a fresh WaveBoard. Init_IP and Init_COM return null on success,
            // or a message that is shown as is.
            this.waveBoard = new WaveBoard_Lib.WaveBoard();
            if (this.combo_Way.SelectedIndex == 1)
            {
                failMsg = this.waveBoard.Init_IP(this.tb_IP.Text);
            }
            else
            {
                failMsg = this.waveBoard.Init_COM(this.combo_COM.Text);
            }
            if (failMsg != null)
            {
                System.Windows.MessageBox.Show(failMsg);
            }
            else
            {
                //电脑和激光器能否通信测试
                if (this.waveBoard.Test_Connect() == true)
                {
                    this.grid_Login.Visibility = System.Windows.Visibility.Hidden;
                    this.lb_COM.Content = this.combo_Way.SelectedIndex == 1 ? this.tb_IP.Text : this.combo_COM.Text;
                    this.tab1.Visibility = System.Windows.Visibility.Visible;
                    this.bar1.Visibility = System.Windows.Visibility.Visible;

                    // Both child controls receive the same board instance. The background worker
                    // later reads and refreshes them through that shared board.
                    myUI_BaseInfo1.Init(this.waveBoard);
                    myUI_Wave1.Init(this.waveBoard);

                    // The Elapsed handler is added and the timer started only on this success
                    // path, so polling begins after the first good connection.
                    this.timer_Fast.Elapsed += new System.Timers.ElapsedEventHandler(timer_Fast_Elapsed);
                    this.timer_Fast.Start();
                }
                else
                {
                    // A board that initialised but did not answer is closed before the failure
                    // message is shown.
                    this.waveBoard.Close();
                    if (isEnglish)
                    {
                        System.Windows.MessageBox.Show("Attempt to connect failed!");
                    }
                    else
                    {
                        System.Windows.MessageBox.Show("连接失败！");
                    }
                }
            }

            // Reached by every path after the cursor was set to AppStarting, so the busy cursor is
            // always restored.
            this.Cursor = System.Windows.Input.Cursors.Arrow;
        }

        /// <summary>
        /// Shows the main view whatever Init_IP or Init_COM returns. The timer is not started here,
        /// so no periodic reads happen in demo mode.
        /// </summary>
        private void Demo_Connect_Click()
        {
            this.Cursor = System.Windows.Input.Cursors.AppStarting;

            this.waveBoard = new WaveBoard_Lib.WaveBoard();
            string failmsg = null;
            if (this.combo_Way.SelectedIndex == 1)
            {
                failmsg = this.waveBoard.Init_IP(this.tb_IP.Text);
            }
            else
            {
                failmsg = this.waveBoard.Init_COM(this.combo_COM.Text);
            }
            this.grid_Login.Visibility = System.Windows.Visibility.Hidden;
            this.lb_COM.Content = this.combo_Way.SelectedIndex == 1 ? this.tb_IP.Text : this.combo_COM.Text;
            this.tab1.Visibility = System.Windows.Visibility.Visible;
            this.bar1.Visibility = System.Windows.Visibility.Visible;

            myUI_BaseInfo1.Init(this.waveBoard);
            myUI_Wave1.Init(this.waveBoard);

            this.Cursor = System.Windows.Input.Cursors.Arrow;
        }

        /// <summary>
        /// Null until InitializeBackgoundWorker runs from Window_Loaded. It is shared by every
        /// timer tick, so at most one poll runs at a time.
        /// </summary>
        System.ComponentModel.BackgroundWorker BackgroundWorkerUpdate;
        private void timer_Fast_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Runs on a thread-pool thread every 500 ms. If the previous poll is still busy, the
            // tick is skipped rather than queued.
            if (BackgroundWorkerUpdate != null) if (!BackgroundWorkerUpdate.IsBusy) BackgroundWorkerUpdate.RunWorkerAsync();
        }

        
        private void InitializeBackgoundWorker()
        {
            this.BackgroundWorkerUpdate = new BackgroundWorker();
            this.BackgroundWorkerUpdate.DoWork += new DoWorkEventHandler(BackgroundWorkerUpdate_DoWork);
            this.BackgroundWorkerUpdate.RunWorkerCompleted += new RunWorkerCompletedEventHandler(BackgroundWorkerUpdate_RunWorkerCompleted);
            // Cancellation is enabled, but no method of this window calls CancelAsync.
            this.BackgroundWorkerUpdate.WorkerSupportsCancellation = true;
        }

        /// <summary>
        /// Runs on a worker thread and only reads from the board. Display updates are left to
        /// RunWorkerCompleted, so each read finishes before its refresh.
        /// </summary>
        private void BackgroundWorkerUpdate_DoWork(object sender, DoWorkEventArgs e)
        {
            if (this.waveBoard != null)
            {
                this.waveBoard.Read_Version();
                myUI_BaseInfo1.Read();
                myUI_Wave1.Read();
            }
        }

        /// <summary>
        /// RunWorkerAsync is called from the timer's thread-pool thread, which has no WPF
        /// synchronization context. So this handler may also run off the UI thread, which is why
        /// Refresh_COM and Refresh_Version marshal through Dispatcher.Invoke.
        /// </summary>
        private void BackgroundWorkerUpdate_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (this.waveBoard != null)
            {
                this.Refresh_COM();
                this.Refresh_Version();
                myUI_BaseInfo1.Refresh();
                myUI_Wave1.Refresh();
            }
        }

        private void Refresh_Version()
        {
            if (this.waveBoard != null)
            {
                try
                {
                    // Version.data is converted to a double and shown without trailing zeros. For
                    // example, "2.10" is displayed as 2.1. If the conversion throws, the catch
                    // leaves the label unchanged.
                    double data = Convert.ToDouble(this.waveBoard.baseInfo.Version.data);


                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        // The label is written only when the text changes, so most 500 ms ticks
                        // cause no UI update.
                        if (this.lb_Version.Content.ToString() != data.ToString())
                        {
                            this.lb_Version.Content = data.ToString();
                        }

                    }));
                }
                catch { }
            }
        }

        /// <summary>
        /// These brushes are created once on the UI thread and reused. That lets the reference
        /// checks in Refresh_COM skip reassigning a fill that is already set.
        /// </summary>
        SolidColorBrush brush_Green = new SolidColorBrush(Colors.GreenYellow);
        SolidColorBrush brush_Red = new SolidColorBrush(Colors.Red);
        private void Refresh_COM()
        {
            if (this.waveBoard != null)
            {
                try
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        // The connected flag is read inside the dispatcher call, so the LED shows
                        // the board's state at the moment it is drawn: green when connected and
                        // red otherwise.
                        if (this.waveBoard.connected)
                        {
                            if (this.ellipse_LED.Fill != brush_Green)
                            {
                                this.ellipse_LED.Fill = brush_Green;
                            }
                        }
                        else
                        {
                            if (this.ellipse_LED.Fill != brush_Red)
                            {
                                this.ellipse_LED.Fill = brush_Red;
                            }
                        }
                    }));
                }
                catch { }
            }
        }
        #endregion< 界面成员 >

        #region< 快捷键 >
        /// <summary>
        /// 窗口快捷键
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Only Ctrl+Alt+Shift+A in IP mode shows the hidden adapter-check link. The same keys
            // in serial mode do nothing.
            if ((e.KeyboardDevice.Modifiers & System.Windows.Input.ModifierKeys.Control) == System.Windows.Input.ModifierKeys.Control && (e.KeyboardDevice.Modifiers & System.Windows.Input.ModifierKeys.Alt) == System.Windows.Input.ModifierKeys.Alt && (e.KeyboardDevice.Modifiers & System.Windows.Input.ModifierKeys.Shift) == System.Windows.Input.ModifierKeys.Shift)
            {
                if (e.Key == Key.A)
                {
                    if (this.combo_Way.SelectedIndex == 1)
                    {
                        this.tb_LocalIP_Detection.Visibility = System.Windows.Visibility.Visible;
                    }
                }
            }
            else if (e.Key == Key.Escape)
            {
            }
        }
        #endregion< 快捷键 >

        #region< 文本框的交互效果 >
        private void textBlock_MouseEnter(object sender, MouseEventArgs e)
        {
            if (sender is TextBlock)
            {
                TextBlock tb = sender as TextBlock;
                // Alpha 230 gives near-black text on hover and on mouse-up. Alpha 150, set on
                // leave and by the MouseDown handlers below, gives lighter text, so a press dims
                // the link until release.
                tb.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(230, 0, 0, 0));
            }
        }
        private void textBlock_MouseLeave(object sender, MouseEventArgs e)
        {
            if (sender is TextBlock)
            {
                TextBlock tb = sender as TextBlock;
                tb.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(150, 0, 0, 0));
            }
        }
        private void textBlock_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (sender is TextBlock)
            {
                TextBlock tb = sender as TextBlock;
                tb.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(230, 0, 0, 0));
            }
        }
        #endregion< 文本框的交互效果 >

        #region< 检测与电脑网段是否一致 >
        private void tb_LocalIP_Detection_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.tb_LocalIP_Detection.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(150, 0, 0, 0));

            // Fills the adapter list. On success it also reveals the config and auto-IP links, so
            // those links can only be reached after this step.
            GetNetworkList();
        }
        #endregion< 检测与电脑网段是否一致 >

        #region< 自动配置电脑网段与激光器IP一致 >
        private void tb_LocalIP_Config_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.tb_LocalIP_Config.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(150, 0, 0, 0));

            // Passing true makes the method first validate the typed laser IP, and it also reports
            // when the segments already match.
            this.Config_LocalIP_AppointNetwork(true);
        }
        #endregion< 自动配置电脑网段与激光器IP一致 >

        #region< 自动配置电脑IP >
        private void tb_LocalIP_Auto_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.tb_LocalIP_Auto.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(150, 0, 0, 0));

            // Works on the adapter picked in combo_Network, which GetNetworkList must have filled
            // beforehand.
            this.Auto_LocalIP_AppointNetwork();
        }
        #endregion< 自动配置电脑IP >

        #region< 自动配置电脑IP - 随机一个IP >
        /// <summary>
        /// 检测输入的IP是否合法
        /// </summary>
        private bool Detection_InputIP()
        {
            // Returns true only when the text is a valid IP address and TCP_Helper reports at
            // least one network. Each failing case shows its own warning and returns false.
            if (TCP_Helper.IsIPAddress(this.tb_IP.Text))
            {
                if (!TCP_Helper.GetAnyNetwork())
                {
                    if (isEnglish)
                    {
                        MessageBox.Show("There is no network connection and you cannot log in to the laser.\n1. Please confirm whether the network is connected.\n2. Please confirm whether the laser is powered on.", "Network Anomaly", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    }
                    else
                    {
                        MessageBox.Show("不存在任何网络连接，无法登陆激光器。\n1.请确认网络是否已连接。\n2.请确认激光器是否已上电。", "网络异常", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    }
                    return false;
                }
                else
                {
                    return true;
                }
            }
            else
            {
                if (isEnglish)
                {
                    MessageBox.Show("IP address format error, please re-enter the IP address!", "Format Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
                else
                {
                    MessageBox.Show("IP地址格式错误，请重新输入IP地址！", "格式错误", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
                return false;
            }
        }
        /// <summary>
        /// Compares the computer's local IP (from TCP_Helper.GetLocalIP) with the typed laser IP.
        /// If they differ, it offers to move the computer onto the laser's segment. It returns true
        /// when the segments already match, when the user declines, or when re-addressing
        /// succeeded. It returns false on invalid input, on a null comparison or on a failed set.
        /// </summary>
        private bool Config_LocalIP_RandomNetwork(bool detection_InputIP = false)
        {
            bool canruncmd = false;
            if (detection_InputIP)
            {
                // With false, input validation is skipped and the match message is suppressed.
                // Only the mismatch prompt and its results are shown.
                canruncmd = this.Detection_InputIP();
            }
            else
            {
                canruncmd = true;
            }
            if (canruncmd)
            {
                string localip = TCP_Helper.GetLocalIP();
                bool? isSameSegment = TCP_Helper.IsSameSegment(localip, this.tb_IP.Text);
                if (isSameSegment == null)
                {
                    //# 理论上不存在这种情况
                    return false;
                }
                else if (isSameSegment == true)
                {
                    if (detection_InputIP)
                    {
                        if (isEnglish)
                        {
                            MessageBox.Show("Computer IP and laser IP are in the same network segment.", "Network segment matching succeeded!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }
                        else
                        {
                            MessageBox.Show("电脑IP与激光器IP已处于同一网段。", "网段匹配成功", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }
                    }
                    return true;
                }
                else
                {
                    MessageBoxResult rlt;
                    if (isEnglish)
                    {
                        rlt = MessageBox.Show("Computer IP and laser IP are not in the same network segment. \nWill computer IP be automatically set to the same network segment?", "Network Segment Inconsistency", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes);
                    }
                    else
                    {
                        rlt = MessageBox.Show("电脑IP与激光器IP不在同一网段。\n是否自动将电脑IP设置至同一网段？", "网段不一致", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes);
                    }
                    if (rlt == MessageBoxResult.Yes)
                    {
                        this.Cursor = System.Windows.Input.Cursors.Wait;
                        App.DoEvents();
                        // A null adapter id is passed here, unlike the adapter-specific version
                        // below. A null result leads to the "no free IP in this segment" message,
                        // and false leads to the network-error message.
                        bool? setOk = TCP_Helper.SetLocalToSameSegmentIP(null, this.tb_IP.Text);
                        this.Cursor = System.Windows.Input.Cursors.Arrow;
                        if (setOk == null)
                        {
                            //# 当前IP地址无法获取
                            if (isEnglish)
                            {
                                MessageBox.Show("All IP in the current segment has been used, and no new IP can be obtained!", "Setup Failed", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                            }
                            else
                            {
                                MessageBox.Show("当前网段所有IP均已被使用，无法获取新的IP！", "设置失败", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                            }
                            return false;
                        }
                        else if (setOk == false)
                        {
                            //# 网络连接异常
                            if (isEnglish)
                            {
                                MessageBox.Show("The network connection is abnormal!\n\n1.Please confirm whether the entered IP is incorrect.\n2.If the entered IP is correct,the current computer account may be restricted by IT. Please try to modify the computer IP manually,or contact IT service personnel.", "Abnormal network connection", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                            }
                            else
                            {
                                MessageBox.Show("网络连接异常！\n\n1.请确认IP输入是否有误！\n2.若IP无误，当前电脑账户可能受IT限制。请尝试手动修改电脑IP，或联系IT服务人员！", "网络连接异常", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                            }
                            return false;
                        }
                        //# 设置成功
                        else
                        {
                            if (isEnglish)
                            {
                                // Even on success, the user is asked to log in again. Nothing in
                                // this method retries the connection.
                                MessageBox.Show("The computer IP and laser IP have been set to the same network segment. Please try to log in to the laser again.\n\nIf the network icon in the lower right corner of the computer is in the search state (circle), please wait for the network search to complete (no more circle), and then try to log in to the laser again.", "Setup Successful", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                            }
                            else
                            {
                                MessageBox.Show("已将电脑的IP与激光器的IP设置至同一网段，请重新尝试登录激光器。\n\n若电脑右下角网络图标处于搜索状态（转圈），请等待网络搜索完毕（不再转圈），再尝试重新登录激光器。", "设置成功", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                            }
                            return true;
                        }
                    }
                    else
                    {
                        // Declining the change still returns true, the same as a match.
                        return true;
                    }
                }
            }
            else
            {
                return false;
            }
        }
        #endregion< 自动配置电脑IP - 随机一个IP >

        #region< 自动配置电脑IP - 指定适配器 >
        /// <summary>
        /// Filled by GetNetworkList in the same order as the combo_Network items. This lets
        /// combo_Network.SelectedIndex be used directly as an index into this list, so the two must
        /// stay in step.
        /// </summary>
        List<TCP_Helper.Network> list_Network = null;
        /// <summary>
        /// 读取电脑网络适配器列表
        /// </summary>
        private void GetNetworkList()
        {
            // The combo is cleared before the query, so an empty result leaves no stale adapter
            // selectable.
            this.combo_Network.SelectedIndex = -1;
            this.combo_Network.Items.Clear();

            this.list_Network = TCP_Helper.GetNetworkInformation();

            if (this.list_Network == null || this.list_Network.Count == 0)
            {
                MessageBox.Show("当前不存在已开启的适配器！");
            }
            else
            {
                for (int i = 0; i < this.list_Network.Count; i++)
                {
                    this.combo_Network.Items.Add(this.list_Network[i].Name);
                }
                // Preselects the first adapter so the config and auto-IP links have a target right
                // away.
                if (this.combo_Network.Items.Count > 0)
                {
                    this.combo_Network.SelectedIndex = 0;
                }

                this.combo_Network.Visibility = System.Windows.Visibility.Visible;
                this.tb_LocalIP_Config.Visibility = System.Windows.Visibility.Visible;
                this.tb_LocalIP_Auto.Visibility = System.Windows.Visibility.Visible;
            }
        }
        //# 电脑指定网络适配器（此功能需求用于避免电脑存在多块网卡时只有一块是用于连接激光器，但是多连接生效）
        /// <summary>
        /// bool：true-设置成功；false-设置失败
        /// </summary>
        private bool Config_LocalIP_AppointNetwork(bool detection_InputIP = false)
        {
            bool canruncmd = false;
            if (detection_InputIP)
            {
                canruncmd = this.Detection_InputIP();
            }
            else
            {
                canruncmd = true;
            }
            if (canruncmd)
            {
                if (this.list_Network == null || this.list_Network.Count == 0)
                {
                    MessageBox.Show("当前不存在已开启的适配器！");
                    return false;
                }
                else if (this.combo_Network.SelectedIndex < 0)
                {
                    MessageBox.Show("请选择一个网络适配器");
                    return false;
                }
                else
                {
                    // Ip is taken from the list entry at the combo's selected index. That is only
                    // correct while list_Network and the combo items keep the same order.
                    string appointNetworkIP = this.list_Network[this.combo_Network.SelectedIndex].Ip.ToString();
                    //# 如果指定网络中含有和用户输入的相同的网段信息，那么：指定网络和用户输入的网络一致，提示成功
                    bool? isSameSegment = TCP_Helper.IsSameSegment(appointNetworkIP, this.tb_IP.Text);
                    if (isSameSegment == null)
                    {
                        //# 理论上不存在这种情况
                        return false;
                    }
                    else if (isSameSegment == true)
                    {
                        if (detection_InputIP)
                        {
                            if (isEnglish)
                            {
                                MessageBox.Show("Computer IP and laser IP are in the same network segment.", "Network segment matching succeeded!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            }
                            else
                            {
                                MessageBox.Show("电脑IP与激光器IP已处于同一网段。", "网段匹配成功", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            }
                        }
                        return true;
                    }
                    else
                    {
                        MessageBoxResult resul;
                        if (isEnglish)
                        {
                            resul = MessageBox.Show("Computer IP and laser IP are not in the same network segment. \nWill computer IP be automatically set to the same network segment?", "Network Segment Inconsistency", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes);
                        }
                        else
                        {
                            resul = MessageBox.Show("电脑IP与激光器IP不在同一网段。\n是否自动将电脑IP设置至同一网段？", "网段不一致", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes);
                        }
                        if (resul == MessageBoxResult.Yes)
                        {
                            this.Cursor = System.Windows.Input.Cursors.Wait;
                            App.DoEvents();
                            //# 电脑指定网络适配器获取IP
                            string adapterId = this.list_Network[this.combo_Network.SelectedIndex].Id;
                            // On this path the adapter's Id is passed instead of null, so only the
                            // selected card is re-addressed. The null and false results are
                            // reported the same way as in the random-network method.
                            bool? setOk = TCP_Helper.SetLocalToSameSegmentIP(adapterId, this.tb_IP.Text);
                            this.Cursor = System.Windows.Input.Cursors.Arrow;
                            if (setOk == null)
                            {
                                //# 当前IP地址无法获取
                                if (isEnglish)
                                {
                                    MessageBox.Show("All IP in the current segment has been used, and no new IP can be obtained!", "Setup Failed", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                                }
                                else
                                {
                                    MessageBox.Show("当前网段所有IP均已被使用，无法获取新的IP！", "设置失败", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                                }
                                return false;
                            }
                            else if (setOk == false)
                            {
                                //# 网络连接异常
                                if (isEnglish)
                                {
                                    MessageBox.Show("The network connection is abnormal!\n\n1.Please confirm whether the entered IP is incorrect.\n2.If the entered IP is correct,the current computer account may be restricted by IT. Please try to modify the computer IP manually,or contact IT service personnel.", "Abnormal network connection", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                                }
                                else
                                {
                                    MessageBox.Show("网络连接异常！\n\n1.请确认IP输入是否有误！\n2.若IP无误，当前电脑账户可能受IT限制。请尝试手动修改电脑IP，或联系IT服务人员！", "网络连接异常", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                                }
                                return false;
                            }
                            //# 设置成功
                            else
                            {
                                if (isEnglish)
                                {
                                    MessageBox.Show("The computer IP and laser IP have been set to the same network segment. Please try to log in to the laser again.\n\nIf the network icon in the lower right corner of the computer is in the search state (circle), please wait for the network search to complete (no more circle), and then try to log in to the laser again.", "Setup Successful", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                                }
                                else
                                {
                                    MessageBox.Show("已将电脑的IP与激光器的IP设置至同一网段，请重新尝试登录激光器。\n\n若电脑右下角网络图标处于搜索状态（转圈），请等待网络搜索完毕（不再转圈），再尝试重新登录激光器。", "设置成功", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                                }
                                return true;
                            }
                        }
                        else
                        {
                            // Declining the change returns true, the same as when the segments
                            // already match.
                            return true;
                        }
                    }
                }
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Switches the selected adapter to automatic addressing. It shows a message instead of
        /// acting when no adapter list or selection exists.
        /// </summary>
        private void Auto_LocalIP_AppointNetwork()
        {
            if (this.list_Network == null || this.list_Network.Count == 0)
            {
                MessageBox.Show("当前不存在已开启的适配器！");
            }
            else if (this.combo_Network.SelectedIndex < 0)
            {
                MessageBox.Show("请选择一个网络适配器");
            }
            else
            {
                //# 电脑指定网络适配器自动获取IP
                string adapterId = this.list_Network[this.combo_Network.SelectedIndex].Id;
                // SetAutoIP returns null on success. Otherwise it returns an error text, which is
                // appended to the failure message.
                string result = TCP_Helper.SetAutoIP(adapterId);
                if (result == null)
                {
                    MessageBox.Show("自动获取IP设置成功！");
                }
                else
                {
                    MessageBox.Show("自动获取IP设置失败！\n\n" + result);
                }
            }
        }
        #endregion< 自动配置电脑IP - 指定适配器 >
    }
}
