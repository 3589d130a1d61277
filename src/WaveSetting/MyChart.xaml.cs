/*
 * Draws a power curve as a polyline on a canvas, scaling each point into the canvas's current
 * pixel size. Callers set Start_Y and Max_X, then pass matching time and power arrays to InitData,
 * which stores them and draws. A size change redraws from the stored arrays, because the pixel
 * positions depend on the canvas size.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace WaveSetting
{
    /// <summary>
    /// MyChart.xaml 的交互逻辑：波形图，x 为时刻 0..Max_X（ms），y 为功率 0..100 %
    /// </summary>
    public partial class MyChart : UserControl
    {
        /// <summary>
        /// 0 时刻的功率（%）
        /// </summary>
        public double Start_Y { get; set; }
        /// <summary>
        /// 横轴终点：释放时间（ms）
        /// </summary>
        public double Max_X { get; set; }
        double[] data_X = new double[0];
        double[] data_Y = new double[0];

        public MyChart()
        {
            InitializeComponent();
        }

        public void InitData(double[] x, int[] y)
        {
            InitData(x, y.Select(v => (double)v).ToArray());
        }

        public void InitData(double[] x, double[] y)
        {
            data_X = x;
            data_Y = y;
            Draw();
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Draw();
        }

        /// <summary>
        /// 从 (0, Start_Y) 连到最后一个时刻非 0 的点
        /// </summary>
        private void Draw()
        {
            double width = canvas1.ActualWidth;
            double height = canvas1.ActualHeight;
            // A Max_X of zero or below would divide by zero, so 1 is used instead.
            double max_X = Max_X > 0 ? Max_X : 1;
            // Trailing zero times are taken as unused slots. If every time is zero, this yields -1
            // and only the start point is drawn.
            int point_end = Array.FindLastIndex(data_X, t => t != 0);
            PointCollection points = new PointCollection();
            // Canvas y grows downward, so power is flipped, e.g. 50 % on a 200-pixel-high canvas
            // lands at y 100.
            points.Add(new Point(0, height - Start_Y / 100 * height));
            for (int i = 0; i <= point_end; i++)
            {
                points.Add(new Point(data_X[i] / max_X * width, height - data_Y[i] / 100 * height));
            }
            line1.Points = points;
        }
    }
}
