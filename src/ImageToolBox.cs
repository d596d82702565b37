/*
 * Image helpers for ASP.NET requests. Resize rescales an image file on the server in place, and
 * GenValidImg draws a random code onto a background picture and sends it as the JPEG response.
 * Both resolve virtual paths through the current HttpContext, so they need a live request. Resize
 * reads pixels from a temporary GUID-named copy instead of the original file. This lets it save
 * the re-encoded result over the original and then delete the copy. GenValidImg stores the
 * generated text in session under "ValidCode" before drawing it, then ends the response.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Web;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Security.Cryptography;

namespace CoreClassLibrary
{
    /// <summary>
    /// 图片工具箱 
    /// </summary>
    public class ImageToolBox
    {
        /// <summary>
        /// 缩图模式
        /// </summary>
        public enum ResizeMode
        {
            /// <summary>
            /// 指定高宽缩放（可能变形） 
            /// </summary>
            FixSize,
            /// <summary>
            /// 指定宽，高按比例 
            /// </summary>
            FixByWidth,
            /// <summary>
            /// 指定高，宽按比例
            /// </summary>
            FixByHeight,
            /// <summary>
            /// 缩小model高度到固定，宽等比缩小
            /// </summary>
            LimitSize,
            /// <summary>
            /// 保持高宽比放大图片
            /// </summary>
            LimitEnlargeSize
        }


        /// <summary>
        /// 按指定模式缩放图片
        /// </summary>
        /// <param name="FilePath">图片文件的虚拟路径</param>
        public static void Resize(string FilePath,ResizeMode mode,int width,int height)
        {
            //------------------------------------------------------
            //参数检查
            //------------------------------------------------------
            String origFilePath = HttpContext.Current.Server.MapPath(FilePath);         //原始文件完整路径
            // The extension is lower-cased and its dot removed below, so ".JPG" becomes "jpg" for
            // the format checks and the MIME lookup.
            String origExtName = Path.GetExtension(origFilePath).ToLower();             //扩展名
            if (origExtName.StartsWith(".")) origExtName = origExtName.Substring(1, origExtName.Length-1);          //去掉符号“.”
            // A missing file returns silently; no exception is raised to the caller.
            if (!File.Exists(origFilePath)) return;                                     //文件不存在

            // Negative sizes return at once. Zero is then rejected only for the dimensions each
            // mode needs, and LimitEnlargeSize has no zero check here.
            if (width < 0 || height < 0) return;

            switch (mode)
            {
                case ResizeMode.FixSize:
                    if (width == 0 || height == 0) return;
                    break;
                case ResizeMode.FixByWidth:
                    if (width == 0) return;
                    break;
                case ResizeMode.FixByHeight:
                    if (height == 0) return;
                    break;
                case ResizeMode.LimitSize:
                    if (width == 0 || height == 0) return;
                    break;
                default:
                    break;
            }

            // Only these six extensions are processed. Any other type returns before the copy is
            // made, so no temporary file is left behind.
            if (origExtName != "bmp" && origExtName != "gif"
                && origExtName != "jpeg" && origExtName != "jpg" && origExtName != "png"
                && origExtName != "tiff") return;
            //------------------------------------------------------
            //建立副本，操作副本，目的是为了不改变原始图片
            //------------------------------------------------------
            String dir = Path.GetDirectoryName(origFilePath);
            // The copy gets a GUID name in the same directory as the original, so it does not
            // overwrite an existing file there.
            string copyPic = dir + "/" + Guid.NewGuid().ToString() + "." + origExtName;       //保存图片名
            System.IO.File.Copy(origFilePath, copyPic, true);                                     //建立副本      
            // The Bitmap is loaded from the copy, so the original file is not held open and can be
            // overwritten by the later save.
            Bitmap myBitmap = new Bitmap(copyPic);

            //------------------------------------------------------
            //绘图
            //------------------------------------------------------
            int oldWidth = myBitmap.Width;                 //原始图片宽度
            int oldHeight = myBitmap.Height;               //原始图片高度

            int newWidth, newHeight;                       // 新图的宽度，高度
            switch (mode)
            {
                case ResizeMode.FixSize:
                    newWidth = width;
                    newHeight = height;
                    break;
                // 以宽度为准，高度按比例
                case ResizeMode.FixByWidth:
                    newWidth = width;
                    // The height is scaled by the width ratio in decimal and truncated by the int
                    // cast. With an 800x600 image and width 400, the result is 400 by
                    // 600*(400/800)=300.
                    newHeight = (int)((decimal)oldHeight * ((decimal)width / (decimal)oldWidth));
                    break;
                case ResizeMode.FixByHeight:
                    newWidth = (int)((decimal)oldWidth * ((decimal)height / (decimal)oldHeight));
                    newHeight = height;
                    break;
                case ResizeMode.LimitSize:
                    // The image is first fitted to the width limit, and if its height still
                    // exceeds the limit it is fitted to the height instead. For 1000x500 in a
                    // 400x300 box, width gives 400x200, which fits. For 500x1000, width gives
                    // 400x800, so it falls back to 150x300. An image already inside the box keeps
                    // its size.
                    if (oldWidth > width || oldHeight > height)  //超出宽或高的限制,优先缩小宽度
                    {
                        newWidth = width;
                        newHeight = (int)((decimal)oldHeight * ((decimal)width / (decimal)oldWidth));
                        if (newHeight > height)
                        {
                            newWidth = (int)((decimal)oldWidth * ((decimal)height / (decimal)oldHeight));
                            newHeight = height;
                        }
                    }
                    else
                    {
                        newWidth = oldWidth;
                        newHeight = oldHeight;
                    }
                    break;
                // The image is fitted into the width-by-height box keeping its ratio, and it is
                // enlarged if it is smaller than the box. For 200x100 in an 800x600 box, the
                // result is 800 by 100*4=400.
                case ResizeMode.LimitEnlargeSize:   // 强限高宽
                    //固定长宽推算长宽
                    newWidth = width;
                    newHeight = (int)((decimal)oldHeight * ((decimal)width / (decimal)oldWidth));
                    if (newHeight > height)   //超出高度继续缩小
                    {
                        newWidth = (int)((decimal)oldWidth * ((decimal)height / (decimal)oldHeight));
                        newHeight = height;
                    }
                    break;
                default: newWidth = 0; newHeight = 0; break;
                    
            }
            // Redrawing is skipped when a size is zero or equals the original, so the original
            // file is left untouched; the copy is still deleted below.
            if (newWidth != 0 && newHeight != 0 && (newWidth != oldWidth || newHeight != oldHeight))
            {                   
                //-------------------------------------------
                //第一构造，以最大的方形框装图片，
                //-------------------------------------------
                Bitmap pubBitMap = new Bitmap(newWidth, newHeight);                                   //公共容器
                //-------------------------------------------
                //第三构造，GDI绘图
                //-------------------------------------------
                Graphics pubGraphics = Graphics.FromImage(pubBitMap);

                //插值算法的质量-呈现质量为 AntialiasHighQuality
                pubGraphics.InterpolationMode = InterpolationMode.HighQualityBicubic;

                //消除锯齿的呈现质量
                pubGraphics.SmoothingMode = SmoothingMode.HighQuality;

                //Gdi+呈现图像的像素偏移模式
                pubGraphics.PixelOffsetMode = PixelOffsetMode.HighQuality;

                //指定的合成图像时的呈现质量
                pubGraphics.CompositingQuality = CompositingQuality.HighQuality;

                //保存图片
                string mimeType = "image/" + origExtName;          //构造MIME类型
                // The MIME type is built from the extension, with "jpg" mapped to image/jpeg
                // because no encoder uses image/jpg.
                if (origExtName == "jpg")
                    mimeType = "image/jpeg";
                //mime类型　　扩展名　　       原始媒体类型
                //image/bmp     *.bmp　　　　　　 Windows32x32BinaryStream
                //image/gif     *.gif　　　　     GIF89a
                //image/jpeg　  *.jpg　*.jpeg　   JFIFStream
                //image/png     *.png　　　　     Png
                //image/tiff    *.tiff　  　       TiffStream
                //用MIME类型取出编码解码器
                ImageCodecInfo myImageCodecInfo = null;
                ImageCodecInfo[] CodecInfoArray = ImageCodecInfo.GetImageEncoders();                    //获取所有相关编码解码器
                for (int i = 0; i < CodecInfoArray.Length; i++)
                {
                    if (CodecInfoArray[i].MimeType == mimeType)
                    {
                        myImageCodecInfo = CodecInfoArray[i];
                        break;
                    }
                }
                //------------------------------------------------------
                //构造，控制图片质量
                //------------------------------------------------------
                //控制画质
                Int64 myQuality = 100L;                                                                                         //照片质量，最高100L
                // One encoder parameter sets quality to 100, the top of the quality scale.
                EncoderParameters myEncoderParameters = new EncoderParameters(1);
                myEncoderParameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, myQuality);         //为下面的BitMap.Save()做准备

                //------------------------------------------------------
                //最后构造，保存图片
                //------------------------------------------------------
                pubGraphics.DrawImage(myBitmap, 0, 0, newWidth, newHeight);    //图片绘图
                // The new image overwrites the original path. This works because myBitmap reads
                // from the copy, not the original file.
                pubBitMap.Save(origFilePath, myImageCodecInfo, myEncoderParameters);                            //保存图片

                //------------------------------------------------------
                //销毁资源
                //------------------------------------------------------
                pubBitMap.Dispose();
                pubGraphics.Dispose();
            }

            //------------------------------------------------------
            //销毁原始文件资源，删除副本
            //------------------------------------------------------
            myBitmap.Dispose();
            // myBitmap is disposed first because an open Bitmap keeps its file locked, which would
            // stop the copy from being deleted.
            File.Delete(copyPic);
        }


        /// <summary>
        /// 生成图片验证码图片
        /// </summary>
        /// <param name="CodeLen">验证码长度</param>
        /// <param name="CodeBase">验证字符集</param>
        /// <param name="BackImgUrl">底图</param>
        /// <param name="font">验证码字体</param>
        /// <param name="color">验证码显示颜色</param>
        /// <param name="x">验证码水平坐标</param>
        /// <param name="y">验证码垂直坐标</param>
        public static void GenValidImg(int CodeLen, string CodeBase, string BackImgUrl, Font font, Color color,
            int x, int y)
        {
            //----------------------------------------------
            //产生随机验证码
            //----------------------------------------------
            string code = "";                               //验证码
            char[] subStr = CodeBase.ToCharArray();

            // Each character uses four cryptographically random bytes read as a uint and reduced
            // modulo the character set size. With 10 characters and a value of 1234567, the index
            // is 1234567 % 10 = 7. A CodeLen of 0 gives an empty code.
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                byte[] buffer = new byte[4];
                for (int i = 0; i < CodeLen; i++)
                {
                    rng.GetBytes(buffer);
                    code += subStr[(int)(BitConverter.ToUInt32(buffer, 0) % (uint)subStr.Length)];
                }
            }

            //----------------------------------------------
            //存储验证码
            //----------------------------------------------
            HttpContext.Current.Session["ValidCode"] = code;

            //----------------------------------------------
            //创建Bitmap
            //----------------------------------------------
            Bitmap newImage = new Bitmap(HttpContext.Current.Server.MapPath(BackImgUrl));      //背景图片
            // The code is drawn directly onto the loaded background bitmap at (x, y) in the given
            // font and colour.
            Graphics newGraphics = Graphics.FromImage(newImage);                               //GDI+
            SolidBrush newBrush = new SolidBrush(color);                                         //填充结图器

            newGraphics.DrawString(code, font, newBrush, x, y);                             //画上验证码

            //----------------------------------------------
            //写入到响应流中
            //----------------------------------------------
            MemoryStream ms = new MemoryStream();                                           //创建内存流
            // The JPEG is encoded into memory before the GDI+ objects are disposed, because only
            // the bytes are needed afterwards.
            newImage.Save(ms, ImageFormat.Jpeg);                                            //保存图片到流中
            //对象清理
            newBrush.Dispose();
            newGraphics.Dispose();
            newImage.Dispose();

            // Clear drops any output already buffered, so the response body holds only the image
            // bytes.
            HttpContext.Current.Response.Clear();
            HttpContext.Current.Response.ContentType = "image/Jpeg";
            HttpContext.Current.Response.BinaryWrite(ms.ToArray());                         //写到响应流中
            ms.Close();

            // Response.End stops the request at this point, so code after the call does not run.
            HttpContext.Current.Response.End();                  //从队列中拿掉线程
        }

    }
}
