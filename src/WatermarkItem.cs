using System.Windows.Media;

namespace ScreenMark
{
    /// <summary>
    /// 平铺水印项（全屏水印的一格）
    /// </summary>
    public class WatermarkItem
    {
        public string Text { get; set; }            //水印文字
        public double X { get; set; }               //位置X
        public double Y { get; set; }               //位置Y
        public double FontSize { get; set; }        //字体大小
        public Color Color { get; set; }            //文字颜色
        public double Opacity { get; set; }         //透明度
        public double Rotation { get; set; }        //旋转角度
        public Color ShadowColor { get; set; }      //阴影颜色
        public bool Shadow { get; set; }            //阴影开关
        public int ShadowBlur { get; set; }         //阴影软化
        public FontFamily FontFamily { get; set; }  //字体
    }
}
