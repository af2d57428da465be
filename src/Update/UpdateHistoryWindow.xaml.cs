/*
 * Shows a borderless window that lists a program's release history as cards and offers to start an
 * update when a newer release exists. The caller sets _jsonData and then calls CheckUpdates with a
 * remote version string. CheckUpdates deserializes the JSON into UpdateRoot and passes the records
 * to ProcessUpdateData, which sorts them, picks the newest and sets _needsUpdate and the indicator
 * text. BuildVersionUI then draws one card per record, and the newest card gets either an update
 * button that runs PerformUpdate or a notice that nothing is needed. The constructor registers the
 * button style that those cards look up by key, and the Loaded handler applies rounded corners and
 * a shadow through DWM.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ScreenMark.Update;
using ScreenMark.WatermarkAdministrator;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using Colors = System.Windows.Media.Colors;
using GroupBox = System.Windows.Controls.GroupBox;
using MessageBox = System.Windows.MessageBox;
using Orientation = System.Windows.Controls.Orientation;
using SolidColorBrush = System.Windows.Media.SolidColorBrush;
using Window = System.Windows.Window;

namespace ScreenMark.Update
{
    public partial class UpdateHistoryWindow : Window
    {
        /// <summary>
        /// 历史更新JSON数据文件
        /// </summary>
        public string _jsonData;
        /// <summary>
        /// Holds the argument of the last CheckUpdates call; it is only displayed in the update
        /// panel and is never compared with the JSON versions.
        /// </summary>
        private string _remoteVersion;
        /// <summary>
        /// Read from APPInterface.版本 in the constructor and again in each CheckUpdates call; when
        /// empty, ProcessUpdateData skips the version comparison.
        /// </summary>
        private string _currentVersion;
        /// <summary>
        /// Stays false unless ProcessUpdateData runs the comparison, and it keeps its previous
        /// value across calls when the comparison is skipped.
        /// </summary>
        private bool _needsUpdate;
        /// <summary>
        /// All deserialized records, highest version first, as left by ProcessUpdateData;
        /// BuildVersionUI draws exactly this list.
        /// </summary>
        private List<UpdateDocument> _allVersions;
        /// <summary>
        /// First element of _allVersions, or null when the list is empty; BuildVersionUI compares
        /// each card's version string against it.
        /// </summary>
        private UpdateDocument _latestVersion;

        // 用于跟踪窗口是否被拖动
        private bool isDragging = false;
        /// <summary>
        /// Only builds the style and reads the local version; no JSON is parsed until CheckUpdates
        /// is called.
        /// </summary>
        public UpdateHistoryWindow()
        {
            InitializeComponent();
            // Must run before BuildVersionUI, which fetches "HighlightButtonStyle" from Resources
            // by key for the update button.
            ConfigureButtonStyles();
            
            // 注册窗口加载事件来应用Windows 11效果
            this.Loaded += Window_Loaded;
            
            // Set here as well, so the field has a value even before CheckUpdates runs.
            _currentVersion = APPInterface.版本;
        }
        /// <summary>
        /// The native window handle exists only once the window has loaded, which is why the DWM
        /// calls are made here and not in the constructor.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Only DllNotFoundException is caught, so any other exception from these calls
            // propagates out of the Loaded handler.
            try
            {
                IntPtr hwnd = new WindowInteropHelper(this).Handle;
                
                // 设置窗口透明背景
                HwndSource hwndSource = HwndSource.FromHwnd(hwnd);
                // A transparent composition background lets the DWM-drawn frame and shadow show
                // where WPF would otherwise paint an opaque fill.
                hwndSource.CompositionTarget.BackgroundColor = Colors.Transparent;
                
                // 启用窗口圆角 (Windows 11)
                int cornerPref = (int)AdminWindow.DWM_WINDOW_CORNER_PREFERENCE.DWMWCP_ROUND;
                // Passes the round-corner preference by reference with its size of 4 bytes, the
                // form DwmSetWindowAttribute expects for an int attribute.
                AdminWindow.DwmSetWindowAttribute(hwnd, 
                    (int)AdminWindow.DwmWindowAttribute.DWMWA_WINDOW_CORNER_PREFERENCE, 
                    ref cornerPref, 
                    sizeof(int));
                
                // 使用窗口阴影
                AdminWindow.MARGINS margins = new AdminWindow.MARGINS
                {
                    leftWidth = -1,
                    rightWidth = -1,
                    topHeight = -1,
                    bottomHeight = -1
                };
                // Margins of -1 on every side extend the DWM frame across the whole client area,
                // which gives the borderless window its system shadow.
                AdminWindow.DwmExtendFrameIntoClientArea(hwnd, ref margins);
            }
            catch (DllNotFoundException)
            {
                // 如果系统不支持DWM API，使用WPF效果替代
                this.Effect = new System.Windows.Media.Effects.DropShadowEffect
                {
                    BlurRadius = 20,
                    ShadowDepth = 0,
                    Opacity = 0.3,
                    Color = Colors.Black
                };
            }
        }
        /// <summary>
       /// 配置按钮样式
       /// </summary>
        private void ConfigureButtonStyles()
        {
            // 如果已经存在这个样式，不需要重新创建
            if (this.Resources.Contains("HighlightButtonStyle"))
                return;
            
            // 创建高亮按钮样式
            Style highlightButtonStyle = new Style(typeof(Button));
            
            // 基础样式
            highlightButtonStyle.Setters.Add(new Setter(Control.BackgroundProperty, 
                new SolidColorBrush((Color)ColorConverter.ConvertFromString("#3498DB"))));
            
            // 鼠标悬停效果
            Trigger hoverTrigger = new Trigger { 
                Property = UIElement.IsMouseOverProperty, 
                Value = true 
            };
            // The hover colour replaces the base background only while IsMouseOver is true; the
            // template shows it through its TemplateBinding on Background.
            hoverTrigger.Setters.Add(new Setter(Control.BackgroundProperty, 
                new SolidColorBrush((Color)ColorConverter.ConvertFromString("#2980B9"))));
            highlightButtonStyle.Triggers.Add(hoverTrigger);
            
            // 按下效果
            Trigger pressedTrigger = new Trigger { 
                Property = Button.IsPressedProperty, 
                Value = true 
            };
            // This trigger is added after the hover trigger, and when both conditions hold at once
            // the later trigger's value wins, so a pressed button shows this colour.
            pressedTrigger.Setters.Add(new Setter(Control.BackgroundProperty, 
                new SolidColorBrush((Color)ColorConverter.ConvertFromString("#1F6dad"))));
            highlightButtonStyle.Triggers.Add(pressedTrigger);
            
            // 其他属性
            highlightButtonStyle.Setters.Add(new Setter(Control.ForegroundProperty, Brushes.White));
            // With border thickness 0, the template's bound BorderThickness draws no outline.
            highlightButtonStyle.Setters.Add(new Setter(Control.BorderThicknessProperty, new Thickness(0)));
            // The template below sets its own fixed padding of 10 on the Border and does not bind
            // this Padding, so changing this value alone has no visible effect.
            highlightButtonStyle.Setters.Add(new Setter(Control.PaddingProperty, new Thickness(10, 10, 10, 10)));
            highlightButtonStyle.Setters.Add(new Setter(FrameworkElement.MarginProperty, new Thickness(0, 10, 0, 5)));
            highlightButtonStyle.Setters.Add(new Setter(FrameworkElement.CursorProperty, Cursors.Hand));
            highlightButtonStyle.Setters.Add(new Setter(Control.FontSizeProperty, 12.0));
            
            // 设置按钮模板
            ControlTemplate buttonTemplate = new ControlTemplate(typeof(Button));
            // The replacement template is a single Border with 6-pixel corners that hosts a
            // centred ContentPresenter; it defines no other visual states.
            FrameworkElementFactory borderFactory = new FrameworkElementFactory(typeof(Border));
            borderFactory.SetValue(Border.CornerRadiusProperty, new CornerRadius(6));
            // TemplateBinding makes the Border follow the Button's Background, which is the link
            // that lets the hover and pressed triggers recolour the shape.
            borderFactory.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(Control.BackgroundProperty));
            borderFactory.SetValue(Border.BorderThicknessProperty, new TemplateBindingExtension(Control.BorderThicknessProperty));
            borderFactory.SetValue(Border.PaddingProperty, new Thickness(10, 10, 10, 10));
            
            FrameworkElementFactory contentPresenterFactory = new FrameworkElementFactory(typeof(ContentPresenter));
            contentPresenterFactory.SetValue(ContentPresenter.HorizontalAlignmentProperty, System.Windows.HorizontalAlignment.Center);
            contentPresenterFactory.SetValue(ContentPresenter.VerticalAlignmentProperty, VerticalAlignment.Center);
            
            // The ContentPresenter is the Border's only child and renders the button's Content,
            // such as the "立即更新" text.
            borderFactory.AppendChild(contentPresenterFactory);
            buttonTemplate.VisualTree = borderFactory;
            
            // Replacing the Template also drops the default chrome, so focus and disabled looks
            // come only from what this template defines.
            highlightButtonStyle.Setters.Add(new Setter(Control.TemplateProperty, buttonTemplate));
            
            // 将样式添加到资源中
            this.Resources.Add("HighlightButtonStyle", highlightButtonStyle);
        }
        /// <summary>
        /// Version.Parse gives numeric ordering, so "1.10.0" sorts above "1.9.0", which a plain
        /// string sort would not do. A value it cannot parse, such as "v1.2" or "1", throws, and
        /// the exception reaches CheckUpdates' general catch.
        /// </summary>
        private void ProcessUpdateData(List<UpdateDocument> updateDocuments)
        {
            // 按版本号降序排序
            _allVersions = updateDocuments
                .OrderByDescending(u => Version.Parse(u.Version))
                .ToList();
            
            // 获取最新版本
            _latestVersion = _allVersions.FirstOrDefault();
            
            // 判断是否需要更新
            if (_latestVersion != null && !string.IsNullOrEmpty(_currentVersion))
            {
                // The newest JSON version is passed first and the local version second; the
                // boolean result alone chooses the red or the green indicator below.
                _needsUpdate = APPInterface.IsNewVersion(_latestVersion.Version, _currentVersion);
            }
            
            // 更新指示器
            if (_latestVersion != null)
            {
                if (_needsUpdate)
                {
                    // UpdateTime is shown exactly as the JSON string, without any date parsing.
                    LatestVersionIndicator.Text = $"有新版本可用: v{_latestVersion.Version} ({_latestVersion.UpdateTime})";
                    LatestVersionIndicator.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#E74C3C"));
                }
                else
                {
                    LatestVersionIndicator.Text = $"当前已是最新版本: v{_latestVersion.Version} ({_latestVersion.UpdateTime})";
                    LatestVersionIndicator.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#27AE60"));
                }
            }
        }
        
        // 构建版本历史的UI
        private void BuildVersionUI()
        {
            // 清空现有UI
            VersionsContainer.Children.Clear();

            // 如果没有版本信息，显示提示
            if (_allVersions == null || !_allVersions.Any())
            {
                // With no records, a single grey message replaces the list and no cards or buttons
                // are built.
                VersionsContainer.Children.Add(new TextBlock { 
                    Text = "没有找到版本更新记录", 
                    Margin = new Thickness(0, 20, 0, 0),
                    FontSize = 14,
                    Foreground = Brushes.Gray
                });
                return;
            }
            
            // 构建UI
            foreach (var version in _allVersions)
            {
                // 判断是否是最新版本
                bool isLatest = version.Version == _latestVersion?.Version;
                
                // 创建卡片容器
                Border card = new Border
                {
                    Background = Brushes.White,
                    BorderBrush = isLatest ? 
                        new SolidColorBrush((Color)ColorConverter.ConvertFromString("#3498DB")) : 
                        Brushes.LightGray,
                    BorderThickness = new Thickness(1),
                    CornerRadius = new CornerRadius(6),
                    Margin = new Thickness(0, 0, 0, 15),
                    Padding = new Thickness(15),
                    Effect = new System.Windows.Media.Effects.DropShadowEffect
                    {
                        BlurRadius = 5,
                        Color = Colors.LightGray,
                        Opacity = 0.5,
                        ShadowDepth = 2
                    }
                };
                
                // 创建卡片内容
                StackPanel cardContent = new StackPanel();
                
                // 标题栏 - 版本号和更新时间
                StackPanel header = new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch
                };
                
                // For the newest card the title is drawn in the accent colour and a red "最新" tag
                // follows it; other cards get only a black title.
                TextBlock versionTitle = new TextBlock
                {
                    Text = $"v{version.Version}",
                    FontSize = 16,
                    FontWeight = FontWeights.Bold,
                    Foreground = isLatest ? 
                        new SolidColorBrush((Color)ColorConverter.ConvertFromString("#3498DB")) : 
                        Brushes.Black,
                    VerticalAlignment = System.Windows.VerticalAlignment.Center
                };
                
                // 添加最新标记
                if (isLatest)
                {
                    Border latestTag = new Border
                    {
                        Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#E74C3C")),
                        CornerRadius = new CornerRadius(3),
                        Padding = new Thickness(5, 2, 5, 2),
                        Margin = new Thickness(8, 0, 0, 0)
                    };
                    
                    TextBlock latestText = new TextBlock
                    {
                        Text = "最新",
                        FontSize = 10,
                        Foreground = Brushes.White,
                        VerticalAlignment = System.Windows.VerticalAlignment.Center
                    };
                    
                    latestTag.Child = latestText;
                    header.Children.Add(versionTitle);
                    // The tag is added after the title so that it appears to the title's right in
                    // the horizontal header.
                    header.Children.Add(latestTag);
                }
                else
                {
                    header.Children.Add(versionTitle);
                }
                
                // 更新时间
                TextBlock updateTime = new TextBlock
                {
                    Text = version.UpdateTime,
                    FontSize = 12,
                    Foreground = Brushes.Gray,
                    Margin = new Thickness(10, 0, 0, 0),
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
                    VerticalAlignment = System.Windows.VerticalAlignment.Center
                };
                // The time is added last, after the tag; inside a horizontal StackPanel its Right
                // alignment does not move it to the far edge.
                header.Children.Add(updateTime);
                
                // 更新标题
                TextBlock updateTitle = new TextBlock
                {
                    Text = version.UpdateTitle,
                    FontSize = 14,
                    FontWeight = FontWeights.Medium,
                    Margin = new Thickness(0, 10, 0, 5),
                    Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#2C3E50"))
                };
                
                // 更新描述
                StackPanel descriptionPanel = new StackPanel
                {
                    Margin = new Thickness(5, 0, 0, 0)
                };
                
                // 将描述按行分割，逐行显示
                string[] descriptionLines = version.UpdateDescription.Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
                // Splitting on both '\r' and '\n' with RemoveEmptyEntries turns "a\r\n\r\nb" into
                // ["a","b"], so each CRLF pair and each blank line disappears. A null
                // UpdateDescription makes Split throw, and that exception reaches CheckUpdates'
                // general catch.
                foreach (var line in descriptionLines)
                {
                    // Catches lines that hold only spaces or tabs, such as " ", which
                    // RemoveEmptyEntries keeps because they are not empty.
                    if (string.IsNullOrWhiteSpace(line))
                        continue;
                        
                    // Each line is trimmed and wraps on its own, so every source line becomes a
                    // separate paragraph.
                    TextBlock lineText = new TextBlock
                    {
                        Text = line.Trim(),
                        FontSize = 12,
                        Margin = new Thickness(0, 3, 0, 3),
                        Foreground = Brushes.DarkGray,
                        TextWrapping = System.Windows.TextWrapping.Wrap
                    };
                    descriptionPanel.Children.Add(lineText);
                }
                
                // 组合卡片内容
                cardContent.Children.Add(header);
                // Fixed order inside the card: header, then title, then description, then the
                // optional action area added below.
                cardContent.Children.Add(updateTitle);
                cardContent.Children.Add(descriptionPanel);
                
                // 添加操作按钮
                if (isLatest && _needsUpdate)
                {
                    // 版本信息
                    StackPanel actionPanel = new StackPanel
                    {
                        Margin = new Thickness(0, 10, 0, 0)
                    };
                    
                    StackPanel versionInfo = new StackPanel
                    {
                        Orientation = Orientation.Horizontal,
                        HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                        Margin = new Thickness(0, 0, 0, 5)
                    };
                    
                    versionInfo.Children.Add(new TextBlock
                    {
                        Text = "当前版本: v" + _currentVersion,
                        FontSize = 10,
                        Foreground = Brushes.DarkGray,
                        Margin = new Thickness(0, 0, 20, 0)
                    });
                    
                    // This shows the CheckUpdates argument rather than _latestVersion, so the two
                    // numbers on screen can differ if the caller's string differs from the JSON.
                    versionInfo.Children.Add(new TextBlock
                    {
                        Text = "最新版本: v" + _remoteVersion,
                        FontSize = 10,
                        Foreground = Brushes.DarkGray
                    });
                    
                    // 更新按钮
                    Button updateButton = new Button
                    {
                        Content = "立即更新",
                        Style = (Style)this.Resources["HighlightButtonStyle"],
                        HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                        MinWidth = 180,
                        MinHeight = 50
                    };
                    // The handler ignores which card it sits on, and at most the newest card has a
                    // button, so one click always triggers the same update.
                    updateButton.Click += (sender, e) => PerformUpdate();

                    actionPanel.Children.Add(versionInfo);
                    actionPanel.Children.Add(updateButton);
                    cardContent.Children.Add(actionPanel);
                }
                else if (isLatest && !_needsUpdate)
                {
                    // 已是最新版本
                    TextBlock latestVersionText = new TextBlock
                    {
                        Text = "您当前使用的已是最新版本",
                        FontSize = 10,
                        Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#27AE60")),
                        Margin = new Thickness(0, 10, 0, 0)
                    };
                    
                    // Shown only on the newest card when no update is needed; older cards end
                    // after their description.
                    cardContent.Children.Add(latestVersionText);
                }
                
                // 将内容添加到卡片
                card.Child = cardContent;
                
                // 将卡片添加到版本容器
                VersionsContainer.Children.Add(card);
            }
        }

        // 更新逻辑
        private void PerformUpdate()
        {
            // Close runs only if 启动更新 returns normally; if it throws, the window stays open and
            // shows the error message instead.
            try
            {
                // 使用APPInterface中的启动更新方法
                APPInterface.启动更新();


                // 退出应用
                Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show("更新失败: " + ex.Message, "更新错误", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        
        // 关闭按钮事件
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // 关闭窗口
            this.Close();
        }


       


        /// <summary>
        /// 检查更新
        /// </summary>
        public void CheckUpdates(string remoteVersion)
        {
            // Both version fields are refreshed on each call, but _needsUpdate is recomputed only
            // inside ProcessUpdateData.
            _remoteVersion = remoteVersion;
            _currentVersion = APPInterface.版本;

            try
            {
                // 确保数据存在
                if (string.IsNullOrEmpty(_jsonData))
                {
                    // An empty or unset _jsonData stops here, so the caller must assign _jsonData
                    // before this call for any cards to appear.
                    MessageBox.Show("JSON数据为空，无法解析", "数据错误", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                // 解析JSON内容
                var updateHistory = JsonConvert.DeserializeObject<UpdateRoot>(_jsonData);
                
                // The null-conditional covers JSON that deserializes to null, such as the literal
                // "null", as well as a missing or empty "update_documents" array; both lead to the
                // information box.
                if (updateHistory?.UpdateDocuments != null && updateHistory.UpdateDocuments.Any())
                {
                    // 处理更新数据
                    ProcessUpdateData(updateHistory.UpdateDocuments);

                     //构建UI
                    BuildVersionUI();
                }
                else
                {
                    MessageBox.Show("JSON解析成功，但未找到更新记录", "提示", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (JsonException jsonEx)
            {
                // Malformed JSON raises a JsonException subtype from the deserializer, so it is
                // reported here; any other failure, such as a Version.Parse error while sorting,
                // falls to the general handler.
                MessageBox.Show($"JSON解析失败: {jsonEx.Message}", "解析错误", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"加载更新记录失败: {ex.Message}", "错误", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Shell execution is required to open a web address in the default browser, because the
        /// address is not an executable file.
        /// </summary>
        private void 重新安装_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo
            {
                FileName = "https://screenmark.example/",
                UseShellExecute = true
            });
        }

        private void 关闭_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        
        // 窗口拖动
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove is only valid while the left button is held, and this check restricts the
            // call to that button.
            if (e.ChangedButton == MouseButton.Left)
            {
                // DragMove blocks until the button is released, and the window follows the mouse
                // during that time.
                this.DragMove();
            }
        }

        private void Window_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The flag is only cleared here, and mouse capture is released only when it is set.
            if (isDragging)
            {
                isDragging = false;
                this.ReleaseMouseCapture();
            }
        }

        /// <summary>
        /// Matches JSON shaped as {"update_documents":[{...}, ...]}; JsonProperty maps the
        /// snake_case keys onto the PascalCase properties.
        /// </summary>
        public class UpdateRoot
        {
            [Newtonsoft.Json.JsonProperty("update_documents")]
            public List<UpdateDocument> UpdateDocuments { get; set; }
        }

        /// <summary>
        /// Every field is a string. Version must parse with System.Version (two to four numeric
        /// parts, like "2.3.1"), UpdateDescription may contain line breaks, and UpdateTime is
        /// displayed as given.
        /// </summary>
        public class UpdateDocument
        {
            /// <summary>
            /// Also used as the identity for the "latest" check, so a second record with the same
            /// version string would be styled as latest too.
            /// </summary>
            [Newtonsoft.Json.JsonProperty("version")]
            public string Version { get; set; }

            [Newtonsoft.Json.JsonProperty("update_title")]
            public string UpdateTitle { get; set; }

            [Newtonsoft.Json.JsonProperty("update_description")]
            public string UpdateDescription { get; set; }

            [Newtonsoft.Json.JsonProperty("update_time")]
            public string UpdateTime { get; set; }
        }
    }
}
