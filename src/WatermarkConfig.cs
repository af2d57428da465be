/*
 * Holds the watermark settings as plain mutable properties with no validation, so each value, such
 * as a zero font size or an empty color string, stays exactly as assigned.
 */
namespace ScreenMark
{
    public class WatermarkConfig
    {
        /// <summary>
        /// Identifier is the only property with a non-empty default; every other string starts
        /// empty, each number at zero and each flag false, so a new instance describes no visible
        /// watermark until filled in.
        /// </summary>
        public string Identifier { get; set; } = "garrolia";    //预留
        public string WatermarkText { get; set; } = "";     //水印文字
        public int FontSize { get; set; } = 0;             //字体大小
        public double PositionX { get; set; } = 0.0;        //位置X
        public double PositionY { get; set; } = 0.0;        //位置Y
        public double Opacity { get; set; } = 0.0;          //透明度
        public double AnimationSpeed { get; set; } = 0.0;   //动画速度
        public bool AnimationXEnabled { get; set; } = false; //X轴动画开关
        public bool AnimationYEnabled { get; set; } = false; //Y轴动画开关
        public string SelectedFont { get; set; } = "";      //字体名称
        public bool FullScreenMode { get; set; } = false;   //全屏模式
        public bool Rotate45Degrees { get; set; } = false;  //旋转角度
        /// <summary>
        /// Color values are kept as free-form strings; no format is checked here.
        /// </summary>
        public string TextColor { get; set; } = "";         //文本颜色
        public bool ShowPcUsername { get; set; } = false;   //显示电脑用户名
        public bool ShowIP { get; set; } = false;           //显示IP地址
        public bool ShowMC { get; set; } = false;           //显示Mac地址

        public bool PasswordConfiguration { get; set; } = false;    //密码配置开关

        public bool UseImageWatermark { get; set; } = false;                //图片水印开关
        public string ImageWatermarkPath { get; set; } = "";                //图片水印路径

        public bool UseBackground { get; set; } = false;                //背景开关
        /// <summary>
        /// BackgroundOption is an unbounded int, and no rule here ties it to UseBackground,
        /// BackgroundColor or BackgroundImagePath.
        /// </summary>
        public int BackgroundOption { get; set; } = 0;                   //背景选项
        public string BackgroundColor { get; set; } = "";                //背景颜色
        public string BackgroundImagePath { get; set; } = "";            //背景图片路径

        public int Reserved { get; set; } = 0;    //预留
    }
}
