/*
 * Shows a window that lists attached camera devices, reads the selected one's PID, VID, firmware
 * version, image output capability and authorization through CameraManage, and logs remote button
 * presses. The CameraManage instance is created when the window loads and is shared by every
 * handler afterwards. A device read opens a preview on the chosen index, queries it, then closes
 * that preview. Button presses arrive through a static event and are appended, timestamped, to the
 * rich text box, which a list refresh clears.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using OneKeyStartServer;

namespace GetDeviceInfo
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        private CameraManage Cameramanage;

        public MainWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Created in Loaded rather than the constructor because the window handle from
            // WindowInteropHelper is only non-zero once the window's native source exists.
            Cameramanage = new CameraManage(new System.Windows.Interop.WindowInteropHelper(this).Handle, false); 
            // The event is static, so removing before adding keeps a repeated Loaded from
            // subscribing the handler twice and logging each press twice.
            CameraManage.RemoteButtonPressed -= CameraManage_RemoteButtonPressed;
            CameraManage.RemoteButtonPressed += CameraManage_RemoteButtonPressed;
        }

        private void CameraManage_RemoteButtonPressed(byte BtnIndex)
        {
            // The press may be raised off the UI thread, so the log write is marshalled to the
            // window's dispatcher before touching the rich text box.
            this.Dispatcher.Invoke(new Action(() => 
            {
                PostMsgOnTtb("检测到按键值:" + BtnIndex);
            }));
        }

        private void Btn_ReflashRead_Click(object sender, RoutedEventArgs e)
        {
            Cmb_Devicelist.Items.Clear();

            List<string> DeviceList = Cameramanage.GetAllTheDevice();
            foreach (string dev in DeviceList)
            {
                Cmb_Devicelist.Items.Add(dev);
            }

            if (Cmb_Devicelist.Items.Count > 0)
            {
                // Preselecting the first entry lets a read run straight after a refresh.
                Cmb_Devicelist.SelectedIndex = 0;
            }

            // 刷新按键
            Rtb_Button_Value_List.Document.Blocks.Clear();
        }

        private void Btn_CopyInfo_Click(object sender, RoutedEventArgs e)
        {
            if (Cmb_Devicelist.Items.Count > 0)
            {
                // Builds the text from the labels as they stand, so it reflects the last device
                // read, not necessarily the currently selected entry.
                Clipboard.SetText("设备:" + Cmb_Devicelist.SelectedItem + "\nPID:" + Lable_PID.Content + "\nVID:" + Lable_VID.Content
                    + "\n固件版本:" + Label_BinVersion.Content + "\n图像输出:" + Lable_ImageOutput.Content + "\n授权:" + Label_SNCheck.Content);
            }
        }

        private void Btn_DeviceRead_Click(object sender, RoutedEventArgs e)
        {
            //清除掉之前相机的读取信息
            Lable_PID.Content = string.Empty;
            Lable_VID.Content = string.Empty;
            Label_BinVersion.Content = string.Empty;
            Label_SNTime.Content = string.Empty;
            Lable_Manufactor.Content = string.Empty;
            Label_SNCheck.Content = string.Empty;

            if (Cmb_Devicelist.Items.Count <= 0)
            {
                return;
            }

            // With items but no selection, the read falls back to the first device.
            if (Cmb_Devicelist.SelectedIndex < 0)
            {
                Cmb_Devicelist.SelectedIndex = 0;
            }

            int index = Cmb_Devicelist.SelectedIndex;
            // The preview is opened before the queries and closed after them; GetImageOutPut takes
            // no index and reads from this open preview.
            Cameramanage.StartPreview(index);

            //判断是否能够适应3.0的软件要求
            if (Cameramanage.GetImageOutPut())
            {
                Lable_ImageOutput.Content = "可适应3.0软件需求";
                Lable_ImageOutput.Foreground = Brushes.Blue;
                Lable_ImageOutput.FontWeight = FontWeights.Bold;
            }
            else
            {
                Lable_ImageOutput.Content = "不可适应3.0软件需求！！！";
                Lable_ImageOutput.Foreground = Brushes.Red;
                Lable_ImageOutput.FontWeight = FontWeights.Bold;
            }

            //获取相机的PID
            Lable_PID.Content = Cameramanage.GetPID(index);

            //获取相机的VID
            Lable_VID.Content = Cameramanage.GetVID(index);

            //获取相机的固件号
            Label_BinVersion.Content = Cameramanage.GetDeviceBCD(index);

            //获取相机的授权
            bool bResult = Cameramanage.CheckCameraDeviceLegal(index);

            if( bResult)
            {
                Label_SNCheck.Content = "已经授权";
                Label_SNCheck.Foreground = Brushes.Blue;
                Label_SNCheck.FontWeight = FontWeights.Bold;

            }
            else
            {
                Label_SNCheck.Content = "未授权!";
                Label_SNCheck.Foreground = Brushes.Red;
                Label_SNCheck.FontWeight = FontWeights.Bold;
            }

            // Closes the preview opened above for the same index.
            Cameramanage.ClosePreview(index);
        }

        public void PostMsgOnTtb(string content)
        {
            Paragraph p = new Paragraph();
            // The timestamp uses DateTime's default culture formatting and sits on its own smaller
            // line above the message.
            Run timeRun = new Run { Text = DateTime.Now + ":\n", FontSize = 8 };
            Run contentRun = new Run() { Text = content, FontSize = 12, Foreground = new SolidColorBrush(Color.FromRgb(00, 167, 123)) };

            p.Inlines.Add(timeRun);
            p.Inlines.Add(contentRun);

            Rtb_Button_Value_List.Document.Blocks.Add(p);
            // Keeps the newest press in view.
            Rtb_Button_Value_List.ScrollToEnd();                                 //滚动到底部
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool, so an indeterminate state goes to the stop branch like
            // unchecked.
            if(Cb_ButtonCheck.IsChecked == true)
            {
                Cameramanage.CheckCameraButtonStateCycleStart();
            }
            else
            {
                Cameramanage.CheckCameraButtonStateCycleStop();
            }
        }
    }
}
