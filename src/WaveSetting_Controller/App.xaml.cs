/*
 * Lets the window repaint during a long call by running the message loop until queued work at
 * higher priority than Background is done.
 */
using System.Windows;
using System.Windows.Threading;

namespace WaveSetting
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// 处理完界面上待办的消息（如重绘），再继续耗时的调用
        /// </summary>
        public static void DoEvents()
        {
            DispatcherFrame frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(f =>
            {
                ((DispatcherFrame)f).Continue = false;
                return null;
            }), frame);
            // This blocks until the Background callback clears Continue, which runs only after
            // input and render work ahead of it.
            Dispatcher.PushFrame(frame);
        }
    }
}
