/*
 * Settings window for an on-screen watermark overlay: every control edit is pushed straight onto
 * the MainUI window (text or image watermark, position, opacity, animation, full-screen tiling,
 * desktop background), and the settings are persisted as WatermarkConfig JSON through
 * APPInterface.加密保存. On load, set_OnLoaded either restores a saved configuration through 读取设置 or
 * applies defaults. While either path assigns control values, the slider and checkbox handlers
 * stay detached, and they are attached only afterwards. The gmai flag, decided in the constructor,
 * gates image watermark, background and pass-phrase features. Non-gmai close paths call
 * APPInterface.用户登录 first when APPInterface.网络() reports true.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows;
using MessageBox = System.Windows.MessageBox;
using Microsoft.Win32;
using Newtonsoft.Json;
using ScreenMark.Procedure;
using ScreenMark.Update;
using ScreenMark.WatermarkAdministrator;
using static ScreenMark.WatermarkAdministrator.AdminWindow;


namespace ScreenMark
{
    public partial class set : Window
    {
        /// <summary>
        /// Owning overlay window. It must be assigned before the window loads, because
        /// set_OnLoaded, LoadFonts (through FontComboBox_SelectionChanged) and most handlers
        /// dereference it without a null check.
        /// </summary>
        public MainWindow MainUI;
        /// <summary>
        /// Path of the copied watermark image, normally garrolia/logo plus the original extension.
        /// It is mirrored into MainUI.图片水印路径 and saved as ImageWatermarkPath.
        /// </summary>
        public string 图片水印路径 = "";
        /// <summary>
        /// Path of the copied background image, garrolia/background plus the original extension. It
        /// is saved as BackgroundImagePath and restored only when UseBackground is true.
        /// </summary>
        public string 背景图片水印路径 = "";
        /// <summary>
        /// Shared size used both as the text font size and as the image watermark's width and
        /// height. It is saved as (int)大小, so 18.7 is stored as 18.
        /// </summary>
        private double 大小 = 18;
        /// <summary>
        /// Assigned only when 读取设置 restores a background colour; the colour that is actually saved
        /// is read back from 背景颜色T.Foreground.
        /// </summary>
        public System.Windows.Media.Color 背景颜色;
        /// <summary>
        /// Either 45 or 0, set by the CheckBox45 handlers or restored from Rotate45Degrees, and
        /// pushed to MainUI.旋转度 by 设置全屏水印.
        /// </summary>
        public double 旋转度 = 0;
        /// <summary>
        /// True only when Hardware.IsProfessionalEdition() returned true in the constructor. Gated
        /// handlers otherwise call AutoStartHelper.专业版提示 and undo the user's action.
        /// </summary>
        public bool gmai = false; // 是否为专业版

        /// <summary>
        /// Filled in by set_OnLoaded and appended by UpdateTextBoxText when 显示MC地址 is checked.
        /// </summary>
        private string primaryMac; // 存储 MAC 地址
        private string primaryIp; // 存储 IP 地址
        private string simpleUsername; // 存储用户名
        /// <summary>
        /// Base watermark text, meaning everything before the first '_'. It is rebuilt by
        /// srkTextBox_TextChanged and 读取设置, and UpdateTextBoxText appends the IP, MAC and user name
        /// to it.
        /// </summary>
        private string simpleTXT = "捷键“Ctrl+Shift+o”设置水印"; // 存储水印文字
        /// <summary>
        /// Text of the last feedback the server accepted. It starts as null, so the first
        /// submission is never rejected as a repeat.
        /// </summary>
        private string 上次反馈;

        public set()
        {
            InitializeComponent();
            Loaded += Window_Loaded;




            // The constructor sets the title and edition-dependent layout, then detaches the value
            // handlers so no assignment made during loading reaches MainUI.
            Hardware Hardware = new Hardware();
            Dictionary<string, object> 验证解码 = ScreenMark.APPInterface.授权数据();

            biaoti.Content = ScreenMark.APPInterface.软件名称 + "  v " + ScreenMark.APPInterface.版本 + "  Copyright © 2022 示例软件工作室-GARROLIA";
            使用图片水印.Content = "使用图片水印（禁用文字水印）专业版功能";
            if (Hardware.IsProfessionalEdition())
            {
                使用图片水印.Content = "使用图片水印（禁用文字水印）";
                // The authorisation dictionary must contain "device_name" here; the Dictionary
                // indexer throws KeyNotFoundException when the key is absent.
                biaoti.Content = ScreenMark.APPInterface.软件名称 + " 专业版 -" + 验证解码["device_name"];
                zhuanybbsc.Visibility = Visibility.Collapsed;
                gmai = true;
                // The larger layout (625 × 800) holds the extra controls shown to gmai users once
                // zhuanybbsc is collapsed.
                Height = 550+75;
                Width = 800;
            }

            // These handlers are attached again later, either in the first-run branch of
            // set_OnLoaded or in the finally block of 读取设置, so default or restored values set in
            // between are not pushed to MainUI or saved half-finished.
            OpacitySlider.ValueChanged -= OpacitySlider_ValueChanged;
            FontSizeSlider.ValueChanged -= FontSizeSlider_ValueChanged;
            PMXSlider.ValueChanged -= PMXSlider_ValueChanged;
            PMYSlider.ValueChanged -= PMYSlider_ValueChanged;
            animationSlider.ValueChanged -= animationSlider_ValueChanged;
            全口令配置.Checked -= 全口令配置_Checked;


            CheckBoxXA.Checked -= CheckBoxXA_Checked; // X轴动态水印
            CheckBoxY.Checked -= CheckBoxY_Checked; // Y轴动态水印
            CheckBoxQP.Checked -= CheckBoxQP_Checked; // 全屏水印
            CheckBox45.Checked -= CheckBox45_Checked; // 旋转45度
            // Filling the screen list can raise 多屏设置_SelectionChanged, but MainUI is still null at
            // this point, so that handler's guard skips it.
            LoadScreens();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Makes the window's composition background transparent and extends the DWM frame over
            // it. Margins of -1 on every side extend the frame across the whole client area.
            try
            {
                // 启用亚克力模糊效果
                var hwnd = new WindowInteropHelper(this).Handle;
                var source = HwndSource.FromHwnd(hwnd);
                source.CompositionTarget.BackgroundColor = Colors.Transparent;
                int trueValue = 0x01;
                // The DWM attribute value is passed by reference as a 4-byte int, with 1 meaning
                // enabled.
                DwmSetWindowAttribute(hwnd, DWMWA_USE_IMMERSIVE_DARK_MODE, ref trueValue, sizeof(int));

                // 扩展窗口到客户端区域
                var margins = new MARGINS { leftWidth = -1, rightWidth = -1, topHeight = -1, bottomHeight = -1 };
                DwmExtendFrameIntoClientArea(hwnd, ref margins);
            }
            catch (DllNotFoundException)
            {
                // 回退到原始阴影效果
                Effect = new System.Windows.Media.Effects.DropShadowEffect
                {
                    BlurRadius = 20,
                    ShadowDepth = 0,
                    Opacity = 0.3,
                    Color = Colors.Black
                };
            }
        }

        /// <summary>
        /// Lists every monitor as a ScreenInfo with a 1-based label ("屏幕 1", "屏幕 2", …) and
        /// preselects the primary one. FirstOrDefault leaves nothing selected when no screen
        /// reports Primary.
        /// </summary>
        private void LoadScreens()
        {
            var screens = System.Windows.Forms.Screen.AllScreens;
            var screenList = new List<ScreenInfo>();
            for (int i = 0; i < screens.Length; i++)
            {
                var screen = screens[i];
                screenList.Add(new ScreenInfo
                {
                    Screen = screen,
                    DisplayName = $"屏幕 {i + 1}"
                });
            }
            多屏设置.ItemsSource = screenList;
            多屏设置.SelectedItem = screenList.FirstOrDefault(s => s.Screen.Primary); // 默认选中主屏幕
        }

        /// <summary>
        /// Item type for 多屏设置. DisplayName is required, so every object initializer must set it.
        /// </summary>
        public class ScreenInfo
        {
            public System.Windows.Forms.Screen Screen { get; set; }
            public required string DisplayName { get; set; }
        }

        /// <summary>
        /// Moves both watermark elements to the chosen screen's working-area origin and resizes
        /// MainUI to half that area. For example, a 1920 × 1040 working area gives a 960 × 520
        /// window.
        /// </summary>
        private void 多屏设置_SelectionChanged(object sender, RoutedEventArgs e)
        {
            if (多屏设置.SelectedItem is ScreenInfo selectedScreen && MainUI != null)
            {
                var screen = selectedScreen.Screen;
                var bounds = screen.WorkingArea; // 使用WorkingArea避免覆盖任务栏
                Canvas.SetLeft(MainUI.WatermarkText, bounds.X);
                Canvas.SetTop(MainUI.WatermarkText, bounds.Y);
                Canvas.SetLeft(MainUI.WatermarkImage, bounds.X);
                Canvas.SetTop(MainUI.WatermarkImage, bounds.Y);
                // 调整MainUI窗口大小到所选屏幕
                MainUI.Width = bounds.Width / 2;
                MainUI.Height = bounds.Height / 2;
            }
        }

        /// <summary>
        /// Runs after construction. It sets slider ranges from the primary work area, fills the
        /// font list, then either restores the saved configuration or wires handlers and applies
        /// first-run defaults.
        /// </summary>
        private void set_OnLoaded(object sender, RoutedEventArgs e)
        {
            // 禁用背景图片选择
            选择背景图片按钮.IsEnabled = false;
            提示.Content = "";

            double screenHeight = System.Windows.SystemParameters.WorkArea.Height;
            double screenWidth = System.Windows.SystemParameters.WorkArea.Width;
            // Slider maxima follow the primary screen's work area, so positions beyond it are
            // coerced down to the edge.
            PMYSlider.Maximum = screenHeight;
            PMXSlider.Maximum = screenWidth;
            LoadFonts();
            选择图片按钮.IsEnabled = false;
            背景选项.SelectedIndex = 0; // 默认图片背景

            // 检查配置文件
            bool isFirstRun = !File.Exists(ScreenMark.APPInterface.本地配置路径);
            if (!isFirstRun)
            {

                读取设置();
            }
            else
            {
                // 设置默认值
                CheckBoxXA.Checked += CheckBoxXA_Checked; // X轴动态水印
                CheckBoxY.Checked += CheckBoxY_Checked;// Y轴动态水印
                CheckBoxQP.Checked += CheckBoxQP_Checked;// 全屏水印
                CheckBox45.Checked += CheckBox45_Checked; // 旋转45度
                全口令配置.Checked += 全口令配置_Checked;//全口令配置
                显示阴影.Checked += 显示阴影_Checked;//显示阴影


                OpacitySlider.ValueChanged += OpacitySlider_ValueChanged;
                FontSizeSlider.ValueChanged += FontSizeSlider_ValueChanged;
                PMXSlider.ValueChanged += PMXSlider_ValueChanged;
                PMYSlider.ValueChanged += PMYSlider_ValueChanged;
                animationSlider.ValueChanged += animationSlider_ValueChanged;


                Canvas.SetLeft(MainUI.WatermarkText, screenHeight / 2);
                Canvas.SetTop(MainUI.WatermarkText, screenWidth / 2);
                Canvas.SetLeft(MainUI.WatermarkImage, screenHeight / 2);
                Canvas.SetTop(MainUI.WatermarkImage, screenWidth / 2);
                // Because the handlers are now attached, these assignments pass through
                // PMXSlider_ValueChanged and PMYSlider_ValueChanged, which reposition both
                // watermark elements whenever the value actually changes.
                PMYSlider.Value = screenHeight / 2;
                PMXSlider.Value = screenWidth / 2;
            }

            版本检测.Content = "版本：v " + ScreenMark.APPInterface.版本 + " 检测更新";
            // 加载授权数据
            Hardware Hardware = new Hardware();
            key.Text = Hardware.GetTheSerialNumber();


            //获取软件自身是否开机启动状态
            开机启动.IsChecked = AutoStartHelper.IsAutoStartEnabled();


            primaryIp = Hardware.GetPrimaryIpAddress();
            primaryMac = Hardware.GetPrimaryMacAddress();
            simpleUsername = WindowsIdentity.GetCurrent().Name.Split('\\').Last();
        }

        /// <summary>
        /// Switching to image mode requires gmai. Unchecking the box in the non-gmai branch raises
        /// 使用图片水印_Unchecked, which returns at once because gmai is false.
        /// </summary>
        private async void 使用图片水印_Checked(object sender, RoutedEventArgs e)
        {

            if (gmai == false)
            {
                AutoStartHelper.专业版提示();
                使用图片水印.IsChecked = false;
                return;
            }
            // 同步状态到MainWindow
            MainUI.使用图片水印 = true;
            MainUI.图片水印路径 = 图片水印路径;
            图片路径显示.Text = 图片水印路径;

            // Disables the text-only controls, enables the image picker, and clears and locks the
            // 45° rotation.
            禁用文字水印控件(true); // 启用图片水印

            // Passing false saves without closing the window.
            保存(false);

            
            if (MainUI != null)
            {
                if (!string.IsNullOrEmpty(图片水印路径))
                {
                    // MainUI.OpenCSH is awaited only when an image path is already known;
                    // otherwise the user still has to pick one with 选择图片按钮.
                    await MainUI.OpenCSH();
                }
            }
        }
        /// <summary>
        /// Reverts to text mode: it clears MainUI's image path, re-enables the text controls,
        /// saves, reruns MainUI.OpenCSH and reapplies the current full-screen state.
        /// </summary>
        private async void 使用图片水印_Unchecked(object sender, RoutedEventArgs e)
        {
            if (gmai == false) return;
            // 清空图片水印设置
            MainUI.图片水印路径 = "";
            图片路径显示.Text = "禁用文字水印则无法使用图片水印";

            禁用文字水印控件(false); // 禁用图片水印并恢复文字水印控件
            保存(false);
            if (MainUI != null)
            {
                MainUI.使用图片水印 = false;
                await MainUI.OpenCSH();
                MainUI.全屏事件(CheckBoxQP.IsChecked.Value);
            }
        }

        /// <summary>
        /// Turning the background on defaults to the image option. When no usable saved image
        /// exists, garrolia/backgroundmr.png under the application directory is applied instead.
        /// </summary>
        private void 使用背景_Checked(object sender, RoutedEventArgs e)
        {
            if (!gmai)
            {
                AutoStartHelper.专业版提示();
                使用背景.IsChecked = false;
                return;
            }
            背景选项.IsEnabled = true; // 启用背景选项
            // If the index was not already 0, this raises 背景选项_SelectionChanged. 使用背景 is already
            // checked at that point, so that handler applies the image background as well.
            背景选项.SelectedIndex = 0; // 默认选择图片背景
            选择背景图片按钮.IsEnabled = true; // 启用背景图片选择
            背景颜色选择器.IsEnabled = false; // 禁用纯色选择器

            if (!string.IsNullOrEmpty(背景图片水印路径) && System.IO.File.Exists(背景图片水印路径))
            {
                MainUI.SetDesktopBackground(背景图片水印路径); // 应用背景图片
            }
            else
                MainUI.SetDesktopBackground(AppDomain.CurrentDomain.BaseDirectory + "garrolia/backgroundmr.png"); // 应用背景图片

        }

        /// <summary>
        /// Switches between image and colour background. It does nothing unless gmai is set and
        /// 使用背景 is checked. The branch is chosen by the ComboBoxItem's text, which must match the
        /// XAML item content exactly.
        /// </summary>
        private void 背景选项_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!gmai) return;
            if (使用背景.IsChecked == false) return; // 如果背景未启用，则不响应选项更改
            if (背景选项.SelectedItem is System.Windows.Controls.ComboBoxItem selectedItem)
            {
                string selectedOption = selectedItem.Content.ToString();
                System.Diagnostics.Debug.WriteLine($"当前选中的背景选项：{selectedOption}");
                if (selectedOption == "图片背景")
                {
                    选择背景图片按钮.IsEnabled = true;
                    背景颜色选择器.IsEnabled = false;
                    // 如果路径为空，允许选择；否则应用现有图片
                    背景图片路径显示.Text = 背景图片水印路径;
                    if (MainUI != null)
                    {
                        if (!string.IsNullOrEmpty(背景图片水印路径) && System.IO.File.Exists(背景图片水印路径))
                        {
                            MainUI.SetDesktopBackground(背景图片水印路径); // 应用背景图片
                        }
                        else
                            MainUI.SetDesktopBackground(AppDomain.CurrentDomain.BaseDirectory + "garrolia/backgroundmr.png"); // 应用背景图片
                    }

                }
                else if (selectedOption == "颜色背景")
                {
                    背景图片路径显示.Text = "";
                    选择背景图片按钮.IsEnabled = false;
                    背景颜色选择器.IsEnabled = true;
                    // 确保颜色选择有值（如默认黑色），并应用背景
                    var selectedColor = Color.FromRgb(50, 50, 50); // 示例默认色
                    var currentColor = 背景颜色选择.SelectedColor;
                    // A missing colour or one with alpha 0 (fully transparent) falls back to
                    // RGB(50, 50, 50); any visible colour is applied as chosen.
                    if (currentColor.HasValue && currentColor.Value.A != 0) // 检查 A != 0 确保非 (0,0,0,0)
                    {
                        MainUI.SetDesktopBackground(null, currentColor.Value);
                    }
                    else
                    {
                        MainUI.SetDesktopBackground(null, selectedColor); // 使用默认色
                    }
                }
            }
        }
        /// <summary>
        /// Copies the chosen image into the garrolia folder as background plus the original
        /// extension, applies it and saves. Each failure stage shows a message and returns, leaving
        /// the previous path in place.
        /// </summary>
        private void 选择背景图片按钮_Click(object sender, RoutedEventArgs e)
        {
            if (!gmai) return;
            var openFileDialog = new Microsoft.Win32.OpenFileDialog();
            openFileDialog.Filter = "图片文件 (*.png;*.jpg;*.jpeg)|*.png;*.jpg;*.jpeg|所有文件 (*.*)|*.*";
            openFileDialog.Title = "选择背景图片";

            if (openFileDialog.ShowDialog() == true)
            {
                try
                {
                    // 1. 验证原文件
                    string originalPath = openFileDialog.FileName;
                    if (!System.IO.File.Exists(originalPath))
                    {
                        System.Windows.MessageBox.Show("选中的图片文件不存在！", "错误", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }

                    // 2. 强制创建 Logo 文件夹
                    string appDirectory = Path.GetFullPath(AppDomain.CurrentDomain.BaseDirectory);
                    string logoDirectory = Path.Combine(appDirectory, "garrolia");
                    if (!Directory.Exists(logoDirectory))
                    {
                        Directory.CreateDirectory(logoDirectory);
                        if (!Directory.Exists(logoDirectory))
                        {
                            System.Windows.MessageBox.Show($"无法创建文件夹: {logoDirectory}", "错误", MessageBoxButton.OK, MessageBoxImage.Error);
                            return;
                        }
                    }

                    // 3. 生成目标文件路径，始终替换为 background.ext
                    string fileExtension = Path.GetExtension(originalPath);
                    // Only the extension is kept. photo.JPG becomes background.JPG, so choosing a
                    // file with a different extension leaves the older background file next to the
                    // new one.
                    string targetPath = Path.Combine(logoDirectory, $"background{fileExtension}");

                    // 4. 清除现有文件和相关资源
                    if (File.Exists(targetPath))
                    {
                        if (MainUI != null && MainUI.DesktopBackground.Background != null)
                        {
                            // The background brush is released before the delete so the overlay
                            // does not keep the target file open.
                            MainUI.DesktopBackground.Background = null; // 释放背景图像资源
                        }
                        // Up to three delete attempts, 100 ms apart, run on the UI thread, so a
                        // locked file blocks it for about 300 ms before the error is shown.
                        int retry = 3;
                        while (retry > 0 && File.Exists(targetPath))
                        {
                            try
                            {
                                File.Delete(targetPath);
                                break;
                            }
                            catch
                            {
                                retry--;
                                Thread.Sleep(100);
                            }
                        }
                        if (File.Exists(targetPath))
                        {
                            System.Windows.MessageBox.Show($"无法替换现有文件: {targetPath}，请关闭占用程序后重试", "错误", MessageBoxButton.OK, MessageBoxImage.Error);
                            return;
                        }
                    }

                    // 5. 使用流复制图片
                    using (FileStream sourceStream = new FileStream(originalPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                    using (FileStream destStream = new FileStream(targetPath, FileMode.Create, FileAccess.Write, FileShare.None))
                    {
                        sourceStream.CopyTo(destStream);
                    }

                    // 6. 验证复制结果
                    if (!File.Exists(targetPath))
                    {
                        System.Windows.MessageBox.Show($"文件复制失败，目标文件未创建: {targetPath}", "错误", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }

                    // 7. 更新路径和UI显示
                    背景图片水印路径 = targetPath;
                    背景图片路径显示.Text = 背景图片水印路径;

                    // 8. 应用到背景
                    if (MainUI != null)
                    {
                        MainUI.SetDesktopBackground(背景图片水印路径); // 应用图片背景
                    }
                    保存(false);
                }
                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show($"操作失败: {ex.Message}\n路径: {Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "garrolia")}", "错误", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }
        /// <summary>
        /// Paints the picker and 背景颜色T with the new colour and applies it as the desktop
        /// background. 背景颜色T.Foreground is the brush that 保存 and SaveCurrentConfig read as
        /// BackgroundColor.
        /// </summary>
        private void 背景颜色选择_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<System.Windows.Media.Color?> e)
        {
            if (e.NewValue.HasValue) // 检查颜色是否已选择
            {
                背景颜色选择.Background = new SolidColorBrush(e.NewValue.Value);
                背景颜色T.Foreground = new SolidColorBrush(e.NewValue.Value);

                MainUI.SetDesktopBackground(null, 背景颜色选择.SelectedColor); // 应用背景色
            }
        }

        /// <summary>
        /// Locks all background controls and calls MainUI.SetDesktopBackground with its default
        /// arguments.
        /// </summary>
        private void 使用背景_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!gmai) return;
            背景选项.IsEnabled = false; // 禁用背景选项
            选择背景图片按钮.IsEnabled = false;  // 禁用背景图片选择
            背景颜色选择器.IsEnabled = false;
            MainUI.SetDesktopBackground(); // 清除背景效果
        }
        /// <summary>
        /// Same copy procedure as the background picker, but into garrolia/logo plus the extension.
        /// The image is then shown on MainUI.WatermarkImage and image mode is switched on. The
        /// method has no gmai check; the button is enabled only through 禁用文字水印控件(true) or
        /// UpdateWatermarkControlsState(true).
        /// </summary>
        private async void 选择图片按钮_Click(object sender, RoutedEventArgs e)
        {
            var openFileDialog = new Microsoft.Win32.OpenFileDialog();
            openFileDialog.Filter = "图片文件 (*.png;*.jpg;*.jpeg)|*.png;*.jpg;*.jpeg|所有文件 (*.*)|*.*";
            openFileDialog.Title = "选择水印图片";

            if (openFileDialog.ShowDialog() == true)
            {
                try
                {
                    // 1. 验证原文件
                    string originalPath = openFileDialog.FileName;
                    if (!System.IO.File.Exists(originalPath))
                    {
                        System.Windows.MessageBox.Show("选中的图片文件不存在！", "错误", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }

                    // 2. 强制创建 Logo 文件夹
                    string appDirectory = Path.GetFullPath(AppDomain.CurrentDomain.BaseDirectory);
                    string logoDirectory = Path.Combine(appDirectory, "garrolia");
                    if (!Directory.Exists(logoDirectory))
                    {
                        Directory.CreateDirectory(logoDirectory);
                        if (!Directory.Exists(logoDirectory))
                        {
                            System.Windows.MessageBox.Show($"无法创建文件夹: {logoDirectory}", "错误", MessageBoxButton.OK, MessageBoxImage.Error);
                            return;
                        }
                    }

                    // 3. 生成目标文件路径，始终替换为 logo.ext
                    string fileExtension = Path.GetExtension(originalPath);
                    string targetPath = Path.Combine(logoDirectory, $"logo{fileExtension}");

                    // 4. 清除现有文件和相关资源
                    if (File.Exists(targetPath))
                    {
                        // 释放水印图片（若有）
                        if (MainUI != null && MainUI.WatermarkImage.Source != null)
                        {
                            // Dropping the current image source before deleting lets the old logo
                            // file be replaced.
                            MainUI.WatermarkImage.Source = null;
                        }


                        // 尝试删除文件
                        int retry = 3; // 最大重试次数
                        while (retry > 0 && File.Exists(targetPath))
                        {
                            try
                            {
                                File.Delete(targetPath);
                                break;
                            }
                            catch
                            {
                                retry--;
                                Thread.Sleep(100); // 短暂延迟
                            }
                        }
                        if (File.Exists(targetPath))
                        {
                            System.Windows.MessageBox.Show($"无法替换现有文件: {targetPath}，请关闭占用程序后重试", "错误", MessageBoxButton.OK, MessageBoxImage.Error);
                            return;
                        }
                    }

                    // 5. 使用流复制图片
                    using (FileStream sourceStream = new FileStream(originalPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                    using (FileStream destStream = new FileStream(targetPath, FileMode.Create, FileAccess.Write, FileShare.None))
                    {
                        sourceStream.CopyTo(destStream);
                    }

                    // 6. 验证复制结果
                    if (!File.Exists(targetPath))
                    {
                        System.Windows.MessageBox.Show($"文件复制失败，目标文件未创建: {targetPath}", "错误", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }

                    // 7. 读取图片字节并显示
                    byte[] imageBytes;
                    using (FileStream fs = new FileStream(targetPath, FileMode.Open, FileAccess.Read))
                    {
                        imageBytes = new byte[fs.Length];
                        fs.Read(imageBytes, 0, imageBytes.Length);
                    }

                    using (var memoryStream = new MemoryStream(imageBytes))
                    {
                        BitmapImage bitmap = new BitmapImage();
                        bitmap.BeginInit();
                        bitmap.StreamSource = memoryStream;
                        // OnLoad decodes everything during EndInit, so the stream can be disposed
                        // right after. Freeze makes the bitmap immutable and usable across
                        // threads.
                        bitmap.CacheOption = BitmapCacheOption.OnLoad; // 立即加载图像数据
                        bitmap.EndInit();
                        bitmap.Freeze(); // 防止资源被锁定
                        if (MainUI != null)
                        {
                            MainUI.WatermarkImage.Source = bitmap; // 显示图片水印
                        }
                    }

                    // 8. 更新路径和UI显示
                    图片水印路径 = targetPath;
                    图片路径显示.Text = 图片水印路径;

                    禁用文字水印控件(true); // 启用图片水印

                    保存(false);
                    if (MainUI != null)
                    {
                        MainUI.使用图片水印 = true;
                        if (!string.IsNullOrEmpty(图片水印路径))
                        {
                            await MainUI.OpenCSH();
                        }
                    }
                    // 同步图片水印状态到MainWindow
                    if (MainUI != null)
                    {
                        MainUI.图片水印路径 = 图片水印路径;
                        MainUI.使用图片水印 = true;
                        MainUI.全屏事件(CheckBoxQP.IsChecked.Value);
                    }
                }
                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show($"操作失败: {ex.Message}\n路径: {Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "garrolia")}", "错误", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// A true argument means image mode: the text-watermark controls are disabled and the image
        /// picker is enabled. In image mode rotation is cleared, which raises CheckBox45_Unchecked
        /// and resets the angle to 0. In text mode rotation is re-enabled only while full-screen is
        /// checked.
        /// </summary>
        private void 禁用文字水印控件(bool isDisabled)
        {
            // 直接控制文字水印相关控件
            srkTextBox.IsEnabled = !isDisabled;
            FontComboBox.IsEnabled = !isDisabled;
            colorPicker.IsEnabled = !isDisabled;
            显示PC用户名.IsEnabled = !isDisabled;
            显示阴影.IsEnabled = !isDisabled;
            选择图片按钮.IsEnabled = isDisabled; // 图片水印选择按钮
            if (isDisabled)
            {
                CheckBox45.IsChecked = false;
                CheckBox45.IsEnabled = false;
            }
            else
            {

                CheckBox45.IsEnabled = CheckBoxQP.IsChecked.Value;
            }
        }

        private void ToggleTopmost_Click(object sender, RoutedEventArgs e)
        {
            this.Topmost = !this.Topmost;
        }

        /// <summary>
        /// Applies one opacity to both watermark elements. 设置全屏水印 also re-tiles and saves, but only
        /// in full-screen mode.
        /// </summary>
        private void OpacitySlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            //// 处理透明度滑块值变化
            MainUI.WatermarkImage.Opacity = OpacitySlider.Value;
            MainUI.WatermarkText.Opacity = OpacitySlider.Value;
            设置全屏水印();
        }

        private void 关于我们_Click(object sender, RoutedEventArgs e)
        {


            string garroliaWebUrl = "https://garrolia.example";
            // On .NET Core and later, UseShellExecute must be true for Process.Start to open a URL
            // in the default browser; the same holds for the other link buttons.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
            {
                FileName = garroliaWebUrl,
                UseShellExecute = true
            });
        }

        /// <summary>
        /// Applies the typed text to MainUI and saves with 最小化 = true, which ends in 最小化_Click and
        /// closes the window. Non-gmai users first call 用户登录 with the hardware serial, or a fixed
        /// fallback name when the serial is empty, whenever 网络() returns true.
        /// </summary>
        private async void 保存配置_Click(object sender, RoutedEventArgs e)
        {
            if (gmai)
            {
                
                MainUI.WatermarkText.Text = srkTextBox.Text;

                MainUI.isShow = true;
                MainUI.水印 = srkTextBox.Text;
                保存(true);
                return;
            }

            if ( ScreenMark.APPInterface.网络() == true)
            {
                Hardware Hardware = new Hardware();
                string logo = srkTextBox.Text;

                string 用户名 = Hardware.GetTheSerialNumber();
                if (string.IsNullOrEmpty(用户名))
                {
                    用户名 = "GARROLIA";
                }

                // Both branches end up passing the text box contents as the second argument; an
                // empty text is passed as "".
                if (logo == "")
                {
                    await ScreenMark.APPInterface.用户登录(用户名, "");
                }
                else
                {
                    await ScreenMark.APPInterface.用户登录(用户名, logo);
                }
            }
            MainUI.WatermarkText.Text = srkTextBox.Text;

            MainUI.isShow = true;
            MainUI.水印 = srkTextBox.Text;
            保存(true);
        }

        /// <summary>
        /// Keeps 大小 in step with the slider and drives both the font size and the image watermark's
        /// square size. In full-screen image mode the size is held at 18 or more: 12 becomes 18,
        /// while 25 stays 25.
        /// </summary>
        private void FontSizeSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            大小 = FontSizeSlider.Value;
            if (CheckBoxQP.IsChecked.Value && 使用图片水印.IsChecked.Value)
            {
                if (FontSizeSlider.Value <= 18)
                {
                    大小 = 18;
                }
            }

            MainUI.图片水印默认宽度 = 大小;
            MainUI.图片水印默认高度 = 大小;
            MainUI.WatermarkImage.Width = 大小;
            MainUI.WatermarkImage.Height = 大小;

            MainUI.WatermarkText.FontSize = 大小;
            设置全屏水印();
        }

        private void PMXSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The sender is cast so the value comes from the slider that raised the event; a
            // non-Slider sender is ignored.
            var c = sender as Slider;

            if (c != null)
            {
                Canvas.SetLeft(MainUI.WatermarkText, c.Value);
                Canvas.SetLeft(MainUI.WatermarkImage, c.Value);
            }
        }

        private void PMYSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            var c = sender as Slider;
            if (c != null)
            {
                Canvas.SetTop(MainUI.WatermarkText, c.Value);
                Canvas.SetTop(MainUI.WatermarkImage, c.Value);
            }
        }

        /// <summary>
        /// Feeds the string returned by 用户登录, sent with the key box and watermark text, into
        /// SDLoadNewVersion as its release notes.
        /// </summary>
        private async void XQ_Click(object sender, RoutedEventArgs e)//用户更新详情
        {
            await SDLoadNewVersion(await ScreenMark.APPInterface.用户登录(key.Text, srkTextBox.Text));
        }

        /// <summary>
        /// Reads the latest version from the release-notes JSON. A version of "0" shows a
        /// maintenance notice and stops. Any other version opens UpdateHistoryWindow with the same
        /// JSON and runs CheckUpdates. Parse or display errors end up in the general catch.
        /// </summary>
        public async Task SDLoadNewVersion(string releaseNotes)
        {
         
            string latestVersion = "";
            try
            {
                latestVersion = APPInterface.GetLatestVersion(releaseNotes).Version;
                if (latestVersion == "0")
                {
                    System.Windows.MessageBox.Show("软件维护！", "维护");
                    return;
                }

                var historyWindow = new UpdateHistoryWindow();
                historyWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                historyWindow._jsonData = releaseNotes;
                historyWindow.Topmost = true;
                historyWindow.Show();
                historyWindow.CheckUpdates(latestVersion);
                
            }
            catch (HttpRequestException httpEx)
            {
                System.Windows.MessageBox.Show($"无法检查更新: {httpEx.Message}", "网络错误", MessageBoxButton.OK, MessageBoxImage.Error);
              
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show($"更新检查失败: {ex.Message}", "错误", MessageBoxButton.OK, MessageBoxImage.Error);
              
            }
        }

        private void animationSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            MainUI.speed = animationSlider.Value; // 使用MainUI的公共属性访问机制
        }

        /// <summary>
        /// Turns on horizontal movement, locks the X slider and starts the animation. For non-gmai
        /// users only the prompt is shown, and the state set above stays as it is.
        /// </summary>
        private void CheckBoxXA_Checked(object sender, RoutedEventArgs e)//X轴
        {
            MainUI.animateX = true;
            PMXSlider.IsEnabled = false;
            动画播放判断();
            if (gmai)
            {

            }
            else
                AutoStartHelper.专业版提示();

        }

        private void CheckBoxY_Checked(object sender, RoutedEventArgs e)//Y轴
        {
            MainUI.animateY = true;
            PMYSlider.IsEnabled = false;
            动画播放判断();
            if (gmai)
            {

            }
            else
                AutoStartHelper.专业版提示();
        }

        /// <summary>
        /// Clearing an axis re-enables its slider. 动画播放判断 then stops the animation only when
        /// neither axis remains active.
        /// </summary>
        private void CheckBoxY_Unchecked(object sender, RoutedEventArgs e)
        {
            MainUI.animateY = false;
            PMYSlider.IsEnabled = true;
            动画播放判断();

        }

        private void CheckBoxXA_Unchecked(object sender, RoutedEventArgs e)
        {
            MainUI.animateX = false;
            PMXSlider.IsEnabled = true;
            动画播放判断();
        }

        /// <summary>
        /// Animation runs while at least one of MainUI.animateX or MainUI.animateY is true.
        /// </summary>
        private void 动画播放判断()
        {
            if (MainUI.animateX || MainUI.animateY)
            {
                MainUI.SetAnimation(true);
            }
            else
            {
                MainUI.SetAnimation(false);
            }
        }

        /// <summary>
        /// Fills FontComboBox with plain name strings sorted by display name. Selecting index 0
        /// raises FontComboBox_SelectionChanged, which writes to MainUI, so MainUI must already be
        /// set.
        /// </summary>
        private void LoadFonts()
        {
            // 获取系统安装的字体列表并按当前界面语言优先排序
            var sortedFonts = Fonts.SystemFontFamilies
                .OrderBy(f => GetFontDisplayName(f))
                .ToList();
            foreach (var fontFamily in sortedFonts)
            {
                string displayName = GetFontDisplayName(fontFamily);
                FontComboBox.Items.Add(displayName);
            }
            // 初始化SampleTextBlock的字体
            if (FontComboBox.Items.Count > 0)
            {
                FontComboBox.SelectedIndex = 0;
            }
        }
        /// <summary>
        /// Prefers the zh-CN family name, then en-US, then FontFamily.Source, so names are shown in
        /// Chinese wherever the font provides one.
        /// </summary>
        private string GetFontDisplayName(System.Windows.Media.FontFamily fontFamily)
        {
            // 优先使用当前界面语言（zh-CN）的字体名称
            if (fontFamily.FamilyNames.TryGetValue(System.Windows.Markup.XmlLanguage.GetLanguage("zh-CN"), out string chineseName))
            {
                return chineseName;
            }
            // 回退到英文或默认名称
            if (fontFamily.FamilyNames.TryGetValue(System.Windows.Markup.XmlLanguage.GetLanguage("en-US"), out string englishName))
            {
                return englishName;
            }
            return fontFamily.Source; // 最终回退
        }
        private void FontComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (FontComboBox.SelectedItem != null)
            {
                var selectedFontName = FontComboBox.SelectedItem.ToString();
                // A FontFamily is rebuilt from the display string, so the stored or selected name
                // must resolve as a family name.
                SampleTextBlock.FontFamily = new System.Windows.Media.FontFamily(selectedFontName);
                MainUI.WatermarkText.FontFamily = new System.Windows.Media.FontFamily(selectedFontName);
                设置全屏水印();
            }
        }


        /// <summary>
        /// Enters full-screen tiling when MainUI exists and a font is selected. It zeroes positions
        /// and forces both animations off, then pushes text, size, opacity, font, colour and
        /// rotation to MainUI and saves.
        /// </summary>
        private void CheckBoxQP_Checked(object sender, RoutedEventArgs e)
        {
            // 获取当前字体设置
            var fontColor = GetForegroundColorString(SampleTextBlock.Foreground);
            string selectedFont = FontComboBox.SelectedItem?.ToString();
            if (MainUI != null && !string.IsNullOrEmpty(selectedFont))
            {
                // 恢复UI控件状态
                Canvas.SetLeft(MainUI.WatermarkText, 0);
                Canvas.SetTop(MainUI.WatermarkText, 0);
                Canvas.SetLeft(MainUI.WatermarkImage, 0);
                Canvas.SetTop(MainUI.WatermarkImage, 0);
                // Unchecking these raises the Unchecked handlers, which re-enable the position
                // sliders. The lines after this then disable them again, so this order must stay
                // as it is.
                CheckBoxXA.IsChecked = false;
                CheckBoxY.IsChecked = false;
                CheckBoxXA.IsEnabled = false;
                CheckBoxY.IsEnabled = false;
                PMXSlider.IsEnabled = false;
                PMYSlider.IsEnabled = false;
                animationSlider.IsEnabled = false;
                CheckBox45.IsEnabled = true;
                恢复UI();


                MainUI.SetAnimation(false);
                // When 显示PC用户名 is checked, the user name is appended after "-", for example
                // "Secret-user".
                MainUI.水印 = 显示PC用户名.IsChecked.Value ? srkTextBox.Text + "-" + WindowsIdentity.GetCurrent().Name.Split('\\').Last() : srkTextBox.Text;
                MainUI.大小 = 大小;
                MainUI.透明度 = OpacitySlider.Value;
                MainUI.字体 = new System.Windows.Media.FontFamily(selectedFont);
                MainUI.颜色 = fontColor;
                MainUI.旋转度 = CheckBox45.IsChecked.Value ? 45 : 0;
                // The locking of the movement controls is repeated after 全屏事件, so they stay locked
                // in full-screen mode.
                MainUI.全屏事件(true);
                禁用UI(false);

                SaveCurrentConfig(); // 保存配置
            }
        }
        private void CheckBox45_Checked(object sender, RoutedEventArgs e)
        {
            if (MainUI != null)
            {
                旋转度 = 45;
                MainUI.旋转度 = 45;
                设置全屏水印();
            }
        }
        /// <summary>
        /// Leaving full-screen is done by restarting. The configuration is saved with
        /// FullScreenMode and both animations false, ScreenMark.exe in the application directory is
        /// started, and the current process shuts down. If the executable is missing, only an error
        /// is shown and the UI stays as it is.
        /// </summary>
        private void CheckBoxQP_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                // 保存当前配置并强制重启
                var fontColor = GetForegroundColorString(SampleTextBlock.Foreground);
                var backgroundColor = GetForegroundColorString(背景颜色T.Foreground);
                string selectedFont = FontComboBox.SelectedItem?.ToString();

                // 防止空值保存
                if (string.IsNullOrEmpty(selectedFont))
                {
                    selectedFont = "";
                }

                var config = new WatermarkConfig
                {
                    WatermarkText = srkTextBox.Text,
                    FontSize = (int)大小,
                    PositionX = PMXSlider.Value,
                    PositionY = PMYSlider.Value,
                    Opacity = OpacitySlider.Value,
                    AnimationSpeed = animationSlider.Value,
                    AnimationXEnabled = false, // 退出时重置动画状态
                    AnimationYEnabled = false,
                    SelectedFont = selectedFont,
                    FullScreenMode = false,
                    Rotate45Degrees = CheckBox45.IsChecked ?? false,
                    TextColor = fontColor,
                    ShowPcUsername = 显示PC用户名.IsChecked ?? false,
                    PasswordConfiguration = 全口令配置.IsChecked ?? false,
                    ShowIP = 显示IP.IsChecked ?? false,
                    ShowMC = 显示MC地址.IsChecked ?? false,
                    UseImageWatermark = 使用图片水印.IsChecked ?? false,
                    ImageWatermarkPath = 图片水印路径,
                    UseBackground = 使用背景.IsChecked ?? false,
                    BackgroundOption = 背景选项.SelectedIndex,
                    BackgroundColor = backgroundColor,
                    BackgroundImagePath = 背景图片水印路径
                };

                string jsonConfig = JsonConvert.SerializeObject(config, Formatting.Indented);
                ScreenMark.APPInterface.加密保存(jsonConfig, ScreenMark.APPInterface.本地配置路径);

                // 强制重启程序
                string appPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ScreenMark.exe");
                if (File.Exists(appPath))
                {
                    Process.Start(appPath);
                    System.Windows.Application.Current.Shutdown();
                }
                else
                {
                    MessageBox.Show($"未找到应用程序文件: {appPath}", "错误", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"处理配置时出错: {ex.Message}", "错误", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void CheckBox45_Unchecked(object sender, RoutedEventArgs e)
        {
            if (MainUI != null)
            {
                旋转度 = 0;
                MainUI.旋转度 = 0;
                设置全屏水印();
            }
        }
        /// <summary>
        /// A true argument enables the position sliders, the speed slider and both animation
        /// checkboxes; false disables them.
        /// </summary>
        private void 禁用UI(bool isEnabled)
        {
            PMXSlider.IsEnabled = isEnabled;
            PMYSlider.IsEnabled = isEnabled;
            animationSlider.IsEnabled = isEnabled;
            CheckBoxXA.IsEnabled = isEnabled;
            CheckBoxY.IsEnabled = isEnabled;
        }
        private void 恢复UI()
        {
            Canvas.SetLeft(MainUI.WatermarkText, 0);
            Canvas.SetTop(MainUI.WatermarkText, 0);
            Canvas.SetLeft(MainUI.WatermarkImage, 0);
            Canvas.SetTop(MainUI.WatermarkImage, 0);
        }

        /// <summary>
        /// Writes the full configuration and, when 最小化 is true, closes through 最小化_Click(null,
        /// null). The auto-start setting is applied before the font check, so it changes even when
        /// saving stops because no font is selected. Any exception is shown in a message box.
        /// </summary>
        private void 保存(bool 最小化)
        {

            try
            {
                // 获取当前字体设置
                var fontColor = GetForegroundColorString(SampleTextBlock.Foreground);
                var backgroundColor = GetForegroundColorString(背景颜色T.Foreground);
                // 开机启动
                AutoStartHelper.SetAutoStart(开机启动.IsChecked ?? false);

                // The configuration is written only when a font is selected; otherwise a warning
                // is shown and nothing is saved.
                if (FontComboBox.SelectedItem == null)
                {
                    System.Windows.MessageBox.Show("请选择字体", "警告", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                string selectedFont = FontComboBox.SelectedItem?.ToString();
                var config = new WatermarkConfig
                {
                    WatermarkText = srkTextBox.Text,
                    FontSize = (int)大小,
                    PositionX = PMXSlider.Value,
                    PositionY = PMYSlider.Value,
                    Opacity = OpacitySlider.Value,
                    AnimationSpeed = animationSlider.Value,
                    AnimationXEnabled = CheckBoxXA.IsChecked ?? false,
                    AnimationYEnabled = CheckBoxY.IsChecked ?? false,
                    SelectedFont = selectedFont,
                    FullScreenMode = CheckBoxQP.IsChecked ?? false,
                    Rotate45Degrees = CheckBox45.IsChecked ?? false,
                    TextColor = fontColor,
                    ShowPcUsername = 显示PC用户名.IsChecked ?? false,
                    PasswordConfiguration = 全口令配置.IsChecked ?? false,
                    ShowIP = 显示IP.IsChecked ?? false,
                    ShowMC = 显示MC地址.IsChecked ?? false,
                    UseImageWatermark = 使用图片水印.IsChecked ?? false,
                    ImageWatermarkPath = 图片水印路径,
                    UseBackground = 使用背景.IsChecked ?? false,
                    BackgroundOption = 背景选项.SelectedIndex,
                    BackgroundColor = backgroundColor,
                    BackgroundImagePath = 背景图片水印路径
                };
                string jsonConfig = JsonConvert.SerializeObject(config, Newtonsoft.Json.Formatting.Indented);
                ScreenMark.APPInterface.加密保存(jsonConfig, ScreenMark.APPInterface.本地配置路径);
                if (最小化 == true)
                {
                    最小化_Click(null, null);
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show($"保存配置失败: {ex.Message}", "错误", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// Returns the colour in WPF's "#AARRGGBB" form, so opaque red gives "#FFFF0000", which
        /// ColorConverter parses back in 读取设置. Any brush that is not a SolidColorBrush gives an
        /// empty string, which 读取设置 skips.
        /// </summary>
        private static string GetForegroundColorString(System.Windows.Media.Brush foreground)
        {
            return foreground is System.Windows.Media.SolidColorBrush solidBrush ? solidBrush.Color.ToString() : string.Empty;
        }

        /// <summary>
        /// Acts only in full-screen mode when a font is selected. It copies the current text (with
        /// "-user" when 显示PC用户名 is checked), size, opacity, rotation, shadow, colour and font into
        /// MainUI, rebuilds the tiles through UpdateWatermarkItems, and saves. Every slider, colour
        /// or font change made in full-screen mode therefore rewrites the configuration file.
        /// </summary>
        private void 设置全屏水印()
        {
            if (CheckBoxQP.IsChecked.GetValueOrDefault() && MainUI != null) // 如果全屏
            {
                string selectedFont = FontComboBox.SelectedItem?.ToString();
                if (string.IsNullOrEmpty(selectedFont)) return;

                string username = WindowsIdentity.GetCurrent().Name.Split('\\').Last();

                string newwatermark = 显示PC用户名.IsChecked.Value ? srkTextBox.Text + "-" + username : srkTextBox.Text;

                MainUI.水印 = newwatermark;
                MainUI.大小 = 大小;
                MainUI.透明度 = OpacitySlider.Value;
                MainUI.旋转度 = 旋转度;
                MainUI.阴影 = 显示阴影.IsChecked.Value;

                // 更新文字水印的颜色
                if (SampleTextBlock.Foreground is System.Windows.Media.SolidColorBrush solidBrush)
                {
                    MainUI.颜色 = solidBrush.Color.ToString();
                    MainUI.WatermarkText.Foreground = new System.Windows.Media.SolidColorBrush(solidBrush.Color);
                }

                MainUI.字体 = new System.Windows.Media.FontFamily(selectedFont);
                MainUI.UpdateWatermarkItems();
                SaveCurrentConfig(); // 配置保存
            }
        }

        /// <summary>
        /// Same configuration snapshot as 保存, but it never touches auto-start or closes the window.
        /// It returns silently when no font is selected, and failures go only to debug output.
        /// </summary>
        private void SaveCurrentConfig()
        {
            try
            {
                var fontColor = GetForegroundColorString(SampleTextBlock.Foreground);
                var selectedFont = FontComboBox.SelectedItem?.ToString();
                var backgroundColor = GetForegroundColorString(背景颜色T.Foreground);

                if (string.IsNullOrEmpty(selectedFont)) return;

                var config = new WatermarkConfig
                {
                    WatermarkText = srkTextBox.Text,
                    FontSize = (int)大小,
                    PositionX = PMXSlider.Value,
                    PositionY = PMYSlider.Value,
                    Opacity = OpacitySlider.Value,
                    AnimationSpeed = animationSlider.Value,
                    AnimationXEnabled = CheckBoxXA.IsChecked ?? false,
                    AnimationYEnabled = CheckBoxY.IsChecked ?? false,
                    SelectedFont = selectedFont,
                    FullScreenMode = CheckBoxQP.IsChecked ?? false,
                    Rotate45Degrees = CheckBox45.IsChecked ?? false,
                    TextColor = fontColor,
                    ShowPcUsername = 显示PC用户名.IsChecked ?? false,
                    PasswordConfiguration = 全口令配置.IsChecked ?? false,
                    ShowIP = 显示IP.IsChecked ?? false,
                    ShowMC = 显示MC地址.IsChecked ?? false,
                    UseImageWatermark = 使用图片水印.IsChecked ?? false,
                    ImageWatermarkPath = 图片水印路径,
                    UseBackground = 使用背景.IsChecked ?? false,
                    BackgroundOption = 背景选项.SelectedIndex,
                    BackgroundColor = backgroundColor,
                    BackgroundImagePath = 背景图片水印路径
                };
                string jsonConfig = JsonConvert.SerializeObject(config, Formatting.Indented);
                ScreenMark.APPInterface.加密保存(jsonConfig, ScreenMark.APPInterface.本地配置路径);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"保存配置失败: {ex.Message}");
            }
        }

        /// <summary>
        /// Depth-first search that returns the first descendant of type T, checking each child
        /// before its own subtree, or null when none is found or the parent is null.
        /// </summary>
        private T FindVisualChild<T>(DependencyObject parent) where T : DependencyObject
        {
            if (parent == null) return null;
            for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = System.Windows.Media.VisualTreeHelper.GetChild(parent, i);
                if (child != null && child is T)
                    return (T)child;

                T childOfChild = FindVisualChild<T>(child);
                if (childOfChild != null)
                    return childOfChild;
            }
            return null;
        }


        /// <summary>
        /// Restores the saved configuration into the controls and MainUI while the Checked handlers
        /// are detached. The finally block reattaches them, along with the slider handlers detached
        /// in the constructor. It runs even after the early returns for an empty or unparsable
        /// file.
        /// </summary>
        private void 读取设置()
        {
            CheckBoxXA.Checked -= CheckBoxXA_Checked; // X轴动态水印
            CheckBoxY.Checked -= CheckBoxY_Checked; // Y轴动态水印
            CheckBoxQP.Checked -= CheckBoxQP_Checked; // 全屏水印
            CheckBox45.Checked -= CheckBox45_Checked; // 旋转45度
            显示PC用户名.Checked -= 显示PC用户名_Checked; // 显示PC用户名
            显示IP.Checked -= 显示IP_Checked; // 显示IP
            显示MC地址.Checked -= 显示MC地址_Checked; // 显示MC地址
            显示阴影.Checked -= 显示阴影_Checked; // 显示阴影
            使用图片水印.Checked -= 使用图片水印_Checked; // 使用图片水印
            全口令配置.Checked -= 全口令配置_Checked; // 全口令配置
            var screenWidth = System.Windows.SystemParameters.WorkArea.Width;
            var screenHeight = System.Windows.SystemParameters.WorkArea.Height;
            try
            {
                try
                {
                    // Empty content and JSON that deserialises to null both fall back to
                    // LoadDefaultSettings.
                    string jsonConfig = ScreenMark.APPInterface.解密读取();
                    if (string.IsNullOrEmpty(jsonConfig))
                    {
                        MessageBox.Show("配置文件为空，加载默认设置", "警告", MessageBoxButton.OK, MessageBoxImage.Warning);
                        LoadDefaultSettings();
                        return;
                    }

                    var config = JsonConvert.DeserializeObject<WatermarkConfig>(jsonConfig);
                    if (config == null)
                    {
                        MessageBox.Show("配置文件解析失败，加载默认设置", "错误", MessageBoxButton.OK, MessageBoxImage.Error);
                        LoadDefaultSettings();
                        return;
                    }

                    // 应用配置到UI
                    srkTextBox.Text = config.WatermarkText;

                    // 水印文字框用户名格式判断
                    simpleTXT = config.WatermarkText;
                    if (!string.IsNullOrEmpty(simpleTXT))
                    {
                        int index = simpleTXT.IndexOf('_');
                        if (index != -1)
                        {
                            simpleTXT = simpleTXT.Substring(0, index); // 移除指定字符及其后内容
                        }
                    }
                    // Maxima are set before the values, because a slider coerces Value down to
                    // Maximum and a smaller default range would clip saved positions.
                    PMYSlider.Maximum = screenHeight;
                    PMXSlider.Maximum = screenWidth;

                    FontSizeSlider.Value = config.FontSize;
                    // FontSizeSlider_ValueChanged is still detached, so 大小 has to be set directly.
                    大小 = config.FontSize;

                    PMXSlider.Value = config.PositionX;
                    Canvas.SetLeft(MainUI.WatermarkText, config.PositionX);
                    Canvas.SetLeft(MainUI.WatermarkImage, config.PositionX);
                    PMYSlider.Value = config.PositionY;
                    Canvas.SetTop(MainUI.WatermarkText, config.PositionY);
                    Canvas.SetTop(MainUI.WatermarkImage, config.PositionY);

                    OpacitySlider.Value = config.Opacity;
                    animationSlider.Value = config.AnimationSpeed;

                    bool xAnim = config.AnimationXEnabled;
                    CheckBoxXA.IsChecked = xAnim;
                    PMXSlider.IsEnabled = !xAnim;

                    bool yAnim = config.AnimationYEnabled;
                    CheckBoxY.IsChecked = yAnim;
                    PMYSlider.IsEnabled = !yAnim;

                    // Selection works by string equality with the font list. A saved name that is
                    // not in the list leaves the current selection, while SampleTextBlock is still
                    // given the saved family.
                    FontComboBox.SelectedItem = config.SelectedFont;
                    SampleTextBlock.FontFamily = new System.Windows.Media.FontFamily(config.SelectedFont);

                    bool fullScreen = config.FullScreenMode;
                    CheckBoxQP.IsChecked = fullScreen;

                    CheckBox45.IsChecked = config.Rotate45Degrees;
                    if (CheckBox45.IsChecked.Value)
                    {
                        旋转度 = 45;
                    }
                    string fontColor = config.TextColor;
                    if (!string.IsNullOrEmpty(fontColor))
                    {
                        // ColorConverter throws on a malformed string; the outer catch then loads
                        // the defaults.
                        var color = (Color)ColorConverter.ConvertFromString(fontColor);
                        colorPicker.Background = new System.Windows.Media.SolidColorBrush(color);
                        SampleTextBlock.Foreground = new System.Windows.Media.SolidColorBrush(color);
                    }

                    显示PC用户名.IsChecked = config.ShowPcUsername;
                    显示IP.IsChecked = config.ShowIP;
                    显示MC地址.IsChecked = config.ShowMC;

                    bool useImageWatermark = config.UseImageWatermark;
                    使用图片水印.IsChecked = useImageWatermark;

                    图片水印路径 = config.ImageWatermarkPath;
                    图片路径显示.Text = 图片水印路径;

                    全口令配置.IsChecked = config.PasswordConfiguration;

                    bool useBackground = config.UseBackground;
                    使用背景.IsChecked = useBackground;
                    背景选项.SelectedIndex = config.BackgroundOption;
                    // The option list is locked unless the background is in use; the branch below
                    // unlocks it.
                    背景选项.IsEnabled = false;
                    // 应用背景配置
                    if (useBackground)
                    {
                        // 先解析 BackgroundColor 设置背景选项
                        string backgroundColor = config.BackgroundColor;
                        if (!string.IsNullOrEmpty(backgroundColor))
                        {
                            var bgColor = (Color)ColorConverter.ConvertFromString(backgroundColor);
                            背景颜色 = bgColor; // 更新实例变量
                            背景颜色选择.SelectedColor = bgColor;
                            背景颜色T.Foreground = new System.Windows.Media.SolidColorBrush(bgColor);
                            背景颜色选择.Background = new System.Windows.Media.SolidColorBrush(bgColor);
                        }

                        背景选项.IsEnabled = true; // 使用背景时启用背景选项
                        if (背景选项.SelectedItem is System.Windows.Controls.ComboBoxItem selectedItem)
                        {
                            string selectedOption = selectedItem.Content.ToString();
                            System.Diagnostics.Debug.WriteLine($"当前选中的背景选项：{selectedOption}");

                            // 设置背景图片水印路径
                            背景图片水印路径 = config.BackgroundImagePath;
                            背景图片路径显示.Text = 背景图片水印路径;

                            if (selectedOption == "图片背景")
                            {
                                选择背景图片按钮.IsEnabled = true;
                                背景颜色选择器.IsEnabled = false;
                                if (!string.IsNullOrEmpty(背景图片水印路径) && System.IO.File.Exists(背景图片水印路径))
                                {
                                    MainUI.SetDesktopBackground(背景图片水印路径); // 应用背景图片
                                }
                                else
                                    MainUI.SetDesktopBackground(AppDomain.CurrentDomain.BaseDirectory + "garrolia/backgroundmr.png"); // 应用背景图片
                            }
                            else if (selectedOption == "颜色背景")
                            {
                                背景图片路径显示.Text = "";
                                选择背景图片按钮.IsEnabled = false;
                                背景颜色选择器.IsEnabled = true;
                                MainUI.SetDesktopBackground(null, 背景颜色选择.SelectedColor); // 应用背景色
                            }
                        }
                    }

                    if (MainUI != null)
                    {
                        MainUI.使用图片水印 = useImageWatermark;
                        MainUI.图片水印路径 = 图片水印路径;
                        
                    }

                    // Only control states and positions are set here. CheckBoxQP_Checked is
                    // detached, so its MainUI updates and save do not run during the restore.
                    if (fullScreen)
                    {        // 如果全屏设置生效时需要改变控件的状态 确保全屏和移动不冲突

                        Canvas.SetLeft(MainUI.WatermarkText, 0);
                        Canvas.SetTop(MainUI.WatermarkText, 0);
                        Canvas.SetLeft(MainUI.WatermarkImage, 0);
                        Canvas.SetTop(MainUI.WatermarkImage, 0);
                        CheckBoxXA.IsChecked = false;
                        CheckBoxY.IsChecked = false;
                        CheckBoxXA.IsEnabled = false;
                        CheckBoxY.IsEnabled = false;
                        PMXSlider.IsEnabled = false;
                        PMYSlider.IsEnabled = false;
                        animationSlider.IsEnabled = false;
                        CheckBox45.IsEnabled = true;
                    }





                    // 现在在所有属性设置完成后更新控件状态
                    UpdateWatermarkControlsState(useImageWatermark);
                }
                catch (Exception ex)
                {
                    // Any exception part-way through leaves the values restored so far and then
                    // overwrites the main ones with defaults.
                    MessageBox.Show($"读取配置失败: {ex.Message}", "错误", MessageBoxButton.OK, MessageBoxImage.Error);
                    LoadDefaultSettings();
                }
            }
            finally
            {
                CheckBoxXA.Checked += CheckBoxXA_Checked; // X轴动态水印
                CheckBoxY.Checked += CheckBoxY_Checked;   // Y轴动态水印
                CheckBoxQP.Checked += CheckBoxQP_Checked; // 全屏水印
                CheckBox45.Checked += CheckBox45_Checked; // 旋转45度
                显示PC用户名.Checked += 显示PC用户名_Checked; // 显示PC用户名
                显示IP.Checked += 显示IP_Checked;          // 显示IP
                显示MC地址.Checked += 显示MC地址_Checked; // 显示MC地址
                显示阴影.Checked += 显示阴影_Checked;      // 显示阴影
                使用图片水印.Checked += 使用图片水印_Checked; // 使用图片水印
                全口令配置.Checked += 全口令配置_Checked;  // 全口令配置
                OpacitySlider.ValueChanged += OpacitySlider_ValueChanged;
                FontSizeSlider.ValueChanged += FontSizeSlider_ValueChanged;
                PMXSlider.ValueChanged += PMXSlider_ValueChanged;
                PMYSlider.ValueChanged += PMYSlider_ValueChanged;
                animationSlider.ValueChanged += animationSlider_ValueChanged;
                // Overwrites the label set in set_OnLoaded, in a slightly different format.
                版本检测.Content = "版本:" + ScreenMark.APPInterface.版本 + " 检测更新";
            }
        }

        // 集中管理控件状态
        private void UpdateWatermarkControlsState(bool isImageWatermark)
        {
            srkTextBox.IsEnabled = !isImageWatermark;
            FontComboBox.IsEnabled = !isImageWatermark;
            显示PC用户名.IsEnabled = !isImageWatermark;
            colorPicker.IsEnabled = !isImageWatermark;
            SampleTextBlock.IsEnabled = !isImageWatermark;
            颜色标签.IsEnabled = !isImageWatermark;
            选择图片按钮.IsEnabled = isImageWatermark;
            图片路径显示.IsEnabled = isImageWatermark;
        }

        /// <summary>
        /// Used when the saved configuration is empty or unreadable. It resets text, size 18,
        /// opacity 0.5 and speed 10, switches off animation, full-screen, rotation and image mode,
        /// and leaves rotation disabled because full-screen is off.
        /// </summary>
        private void LoadDefaultSettings()
        {
            // 设置默认值
            srkTextBox.Text = "快捷键“Ctrl+Shift+o”设置水印";
            FontSizeSlider.Value = 18;
            大小 = 18;
            OpacitySlider.Value = 0.5;
            animationSlider.Value = 10;
            CheckBoxXA.IsChecked = false;
            CheckBoxY.IsChecked = false;
            显示PC用户名.IsChecked = false;
            CheckBoxQP.IsChecked = false;
            CheckBox45.IsChecked = false; // 默认禁用旋转45度

            使用图片水印.IsChecked = false;
            图片水印路径 = "";
            图片路径显示.Text = "";

            PMXSlider.IsEnabled = true;
            PMYSlider.IsEnabled = true;
            CheckBoxXA.IsEnabled = true;
            CheckBoxY.IsEnabled = true;
            animationSlider.IsEnabled = true;
            CheckBox45.IsEnabled = false; // 非全屏时禁用

            UpdateWatermarkControlsState(false); // 确保应用控件状态
        }

        /// <summary>
        /// SampleTextBlock.Foreground doubles as the store for the text colour, because 保存,
        /// SaveCurrentConfig and 设置全屏水印 all read the colour from it.
        /// </summary>
        private void ColorPicker_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<System.Windows.Media.Color?> e)
        {
            if (e.NewValue.HasValue) // 检查颜色是否已选择
            {
                colorPicker.Background = new SolidColorBrush(e.NewValue.Value);
                SampleTextBlock.Foreground = new SolidColorBrush(e.NewValue.Value);
                MainUI.WatermarkText.Foreground = new SolidColorBrush(e.NewValue.Value);
                设置全屏水印();
            }
        }

        private void GARROLIAHub_Click(object sender, RoutedEventArgs e)
        {


            string garroliaWebUrl = "https://hub.garrolia.example";
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
            {
                FileName = garroliaWebUrl,
                UseShellExecute = true
            });
        }

        private void 显示阴影_Checked(object sender, RoutedEventArgs e)
        {
            if (MainUI == null) return;
            MainUI.阴影 = true;
            // The blur radius comes from MainUI.阴影软化 and is applied to both the overlay text and
            // the input box as a preview.
            MainUI.WatermarkText.Effect = new System.Windows.Media.Effects.DropShadowEffect
            {
                Color = Colors.Black,
                BlurRadius = MainUI.阴影软化
            };
            // 更新预览文本的阴影
            srkTextBox.Effect = new System.Windows.Media.Effects.DropShadowEffect
            {
                Color = Colors.Black,
                BlurRadius = MainUI.阴影软化
            };
            设置全屏水印();
        }

        private void 显示阴影_Unchecked(object sender, RoutedEventArgs e)
        {
            if (MainUI == null) return;
            MainUI.阴影 = false;
            srkTextBox.Effect = null;
            MainUI.WatermarkText.Effect = null;
            设置全屏水印();
        }

        /// <summary>
        /// Rejects, in this order, a repeat of the last accepted feedback, empty text, and text of
        /// six characters or fewer: "abcdef" is refused and "abcdefg" passes. It then opens the
        /// VerificationCode window with a reference to this window. This handler does not post the
        /// feedback itself.
        /// </summary>
        private void 反馈_Click(object sender, RoutedEventArgs e)
        {
            if(平台反馈.Text == 上次反馈)
            {
                System.Windows.MessageBox.Show("您违规操作了，朋友！");
                return;
            }
            
            
            if (平台反馈.Text == "")
            {
                System.Windows.MessageBox.Show("反馈内容不能是空！");
                
                return;
            }
            if (平台反馈.Text.Length <= 6)
            {
                System.Windows.MessageBox.Show("内容太少！");
                return;
            }
            var verificationCode = new VerificationCode();
            verificationCode.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            verificationCode.set = this;
            verificationCode.Topmost = true;
            verificationCode.Show();

            
        }

        
        /// <summary>
        /// Posts the feedback as a multipart form (token, post_id, content, author_name) to the API
        /// host plus APPInterface.反馈接口. The status and the JSON "success" flag are checked, and
        /// errors are reported in a message box.
        /// </summary>
        public async void 反馈()
        {
            提示.Content = "";

            string apiToken = ScreenMark.APPInterface.官方_Token; // API令牌
            string 接口 = "https://" + ScreenMark.APPInterface.官方_API接口;
            if (string.IsNullOrWhiteSpace(平台反馈.Text))
            {
                提示.Content = "请输入反馈内容";
                return;
            }
            try
            {

                using (var client = new HttpClient())
                {
                    // The 30-minute timeout applies to the whole request, including reading the
                    // response.
                    client.Timeout = TimeSpan.FromMinutes(30); // 支持大文件上传

                    var formData = new MultipartFormDataContent();
                    formData.Add(new StringContent(apiToken), "token");
                    formData.Add(new StringContent(ScreenMark.APPInterface.post.ToString()), "post_id");
                    formData.Add(new StringContent(平台反馈.Text), "content");
                    formData.Add(new StringContent("屏幕水印工具用户"), "author_name");

                    HttpResponseMessage response = await client.PostAsync(
                        接口 + ScreenMark.APPInterface.反馈接口,
                        formData
                    );

                    string responseString = await response.Content.ReadAsStringAsync();

                    // 调试输出
                    System.Diagnostics.Debug.WriteLine($"收到响应: {responseString}");

                    // A non-success HTTP status is turned into an exception, so it is reported
                    // through the same catch as network failures.
                    if (!response.IsSuccessStatusCode)
                    {
                        throw new Exception($"服务器返回错误: {response.StatusCode}");
                    }

                    dynamic result = JsonConvert.DeserializeObject(responseString);

                    // The response body must be JSON with a boolean "success"; the else branch
                    // also reads "message". Any other body shape throws inside the dynamic access
                    // and is caught below.
                    if (result.success == true)
                    {
                        // Storing the accepted text is what lets 反馈_Click refuse an identical
                        // resubmission.
                        上次反馈 = 平台反馈.Text;
                        var 查看反馈 = MessageBox.Show(
                            "感谢您的反馈：\n\n" +
                            "我们将在最短的时间处理您的反馈和建议\n" +
                            "点击[确定]可查看您的反馈内容",
                            "提交成功",
                            MessageBoxButton.OKCancel,
                            MessageBoxImage.Information);
                        if (查看反馈 == MessageBoxResult.OK)
                        {
                            // 打开链接
                            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                            {
                                FileName = "https://" + ScreenMark.APPInterface.官方_API接口 + "/" + ScreenMark.APPInterface.post.ToString(),
                                UseShellExecute = true
                            });
                        }
                    }
                    else
                    {
                        MessageBox.Show(string.Format("提交反馈时出错: {0}", result.message));

                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"发生异常: {ex.ToString()}");
                MessageBox.Show($"提交反馈时出错: {ex.Message}");
            }
            提示.Content = "";
        }
        /// <summary>
        /// Closes the window; it is also called with null arguments from 保存(true). Non-gmai users
        /// first call 用户登录, with the same fallback serial, whenever 网络() returns true.
        /// </summary>
        private async void 最小化_Click(object sender, RoutedEventArgs e)
        {
            if (gmai == true)
            {
                Close();
                return;
            }
            if (ScreenMark.APPInterface.网络() == true)
            {
                Hardware Hardware = new Hardware();
                string logo = srkTextBox.Text;

                string 用户名 = Hardware.GetTheSerialNumber();
                if (string.IsNullOrEmpty(用户名))
                {
                    用户名 = "GARROLIA";
                }

                if (logo == "")
                {
                    await ScreenMark.APPInterface.用户登录(用户名, "");
                }
                else
                {
                    await ScreenMark.APPInterface.用户登录(用户名, logo);
                }
            }
            Close();
        }


        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws unless the left button is down, hence the ChangedButton check.
            if (e.ChangedButton == MouseButton.Left)
            {
                DragMove();
            }
        }

        private bool isDragging = false;
        private void Window_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (isDragging)
            {
                isDragging = false;
                ReleaseMouseCapture();
            }
        }
        private void 开发者入口_Click(object sender, RoutedEventArgs e)
        {
            string garroliaWebUrl = "https://hub.garrolia.example/itcghub/";
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
            {
                FileName = garroliaWebUrl,
                UseShellExecute = true
            });

        }
        private void 启动器下载_Click(object sender, RoutedEventArgs e)
        {
            string garroliaWebUrl = "https://hub.garrolia.example/GARROLIA/download/download.html";
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
            {
                FileName = garroliaWebUrl,
                UseShellExecute = true
            });

        }



        /// <summary>
        /// For gmai with 全口令配置 checked, exiting is handed to an AdminWindow in "解密退出" mode with
        /// MainUI attached, and the method returns without exiting. Otherwise the tray exit is
        /// used, and non-gmai users first make the same 用户登录 call as 最小化_Click.
        /// </summary>
        private async void 关闭程序_Click(object sender, RoutedEventArgs e)
        {
            if (gmai == true)
            {
                if (全口令配置.IsChecked.GetValueOrDefault())
                {
                    var adminWindow = new AdminWindow();
                    adminWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    adminWindow.加密 = "解密退出";
                    adminWindow.MainUI = MainUI;
                    adminWindow.Topmost = true;
                    adminWindow.Show();
                    return;
                }
                // The null-conditional calls do nothing when MainUI or its tray is missing.
                MainUI?._systemTray?.ExitApplication();
                return;
            }
            if (ScreenMark.APPInterface.网络() == true)
            {
                Hardware Hardware = new Hardware();
                string logo = srkTextBox.Text;

                string 用户名 = Hardware.GetTheSerialNumber();
                if (string.IsNullOrEmpty(用户名))
                {
                    用户名 = "GARROLIA";
                }

                if (logo == "")
                {
                    await ScreenMark.APPInterface.用户登录(用户名, "");
                }
                else
                {
                    await ScreenMark.APPInterface.用户登录(用户名, logo);
                }
            }

            MainUI?._systemTray?.ExitApplication();
        }




        private void 帮助_Click(object sender, RoutedEventArgs e)
        {

            var result = MessageBox.Show(
                "快捷键说明：\n\n" +
                "1.当设置了全屏背景功能后，可以按键盘 ESC 键退出全屏背景\n" +
                "2.按键盘捷键“Ctrl+Shift+o”打开设置，或右下角任务栏双击程序图标\n\n" +
                "使用说明\n\n" +
                "1.文字水印支持换行功能，按键盘回车键换行内容\n" +
                "2.支持图片水印，格式png/jpg\n" +
                "3.支持纯色和图片背景铺满整个桌面，适合会议活动\n",
                "使用说明");

        }

        /// <summary>
        /// Each toggle writes the auto-start state immediately; 保存 writes it again from the
        /// checkbox on every full save.
        /// </summary>
        private void 开机启动_Checked(object sender, RoutedEventArgs e)
        {
            AutoStartHelper.SetAutoStart(true);
        }
        private void 开机启动_Unchecked(object sender, RoutedEventArgs e)
        {
            AutoStartHelper.SetAutoStart(false);
        }

        private void UpdateTextBoxText()
        {
            // 构建文本列表，按固定顺序
            var parts = new List<string> { simpleTXT };

            // 添加选中的项
            if (显示IP.IsChecked.GetValueOrDefault() && !string.IsNullOrEmpty(primaryIp))
                parts.Add(primaryIp);
            if (显示MC地址.IsChecked.GetValueOrDefault() && !string.IsNullOrEmpty(primaryMac))
                parts.Add(primaryMac);
            if (显示PC用户名.IsChecked.GetValueOrDefault() && !string.IsNullOrEmpty(simpleUsername))
                parts.Add(simpleUsername);

            // 组合文本并更新文本框
            srkTextBox.Text = string.Join("_", parts);
            if (MainUI != null)
            {
                MainUI.水印 = srkTextBox.Text;
                设置全屏水印();
            }
        }

        // 事件处理函数
        private void 显示IP_Checked(object sender, RoutedEventArgs e) => UpdateTextBoxText();
        private void 显示IP_Unchecked(object sender, RoutedEventArgs e) => UpdateTextBoxText();

        private void 显示MC地址_Checked(object sender, RoutedEventArgs e) => UpdateTextBoxText();
        private void 显示MC地址_Unchecked(object sender, RoutedEventArgs e) => UpdateTextBoxText();


        private void 显示PC用户名_Checked(object sender, RoutedEventArgs e) => UpdateTextBoxText();
        private void 显示PC用户名_Unchecked(object sender, RoutedEventArgs e) => UpdateTextBoxText();

        /// <summary>
        /// Split always returns at least one element, so an empty text gives an empty base rather
        /// than an error.
        /// </summary>
        private void srkTextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // 水印文字（IP、MAC、用户名跟在 '_' 之后）
            simpleTXT = srkTextBox.Text.Split('_')[0];
        }

        private void 显示隐藏桌面图标_Checked(object sender, RoutedEventArgs e)
        {
            if (MainUI?._systemTray != null)
            {
                MainUI._systemTray.ISShowDesktopIcons(true, gmai);
            }
        }

        private void 显示隐藏桌面图标_Unchecked(object sender, RoutedEventArgs e)
        {
            if (MainUI?._systemTray != null)
            {
                MainUI._systemTray.ISShowDesktopIcons(false, gmai);
            }
        }

        /// <summary>
        /// For gmai users, checking the box opens an AdminWindow in "加密" mode with a reference to
        /// this window so a pass-phrase can be entered. Non-gmai users get the box unchecked again.
        /// </summary>
        private void 全口令配置_Checked(object sender, RoutedEventArgs e)
        {
            if (!gmai)
            {
                全口令配置.IsChecked = false;
                return;

            }
            var adminWindow = new AdminWindow();
            adminWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            adminWindow.set = this;
            adminWindow.标题 = "输入需要设置的安全口令";
            adminWindow.加密 = "加密";
            adminWindow.Topmost = true;
            adminWindow.Show();

        }
        /// <summary>
        /// Deletes the registry value named by APPInterface.安全口令名称 whenever the box is cleared;
        /// there is no gmai check.
        /// </summary>
        private void 全口令配置_Unchecked(object sender, RoutedEventArgs e)
        {
            RegistryHelper.DeleteFromRegistry(ScreenMark.APPInterface.安全口令名称);
        }

        private void 官网首页_Click(object sender, RoutedEventArgs e)
        {
            string garroliaWebUrl = "https://sm.garrolia.example/";
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
            {
                FileName = garroliaWebUrl,
                UseShellExecute = true
            });
        }
    }

}
