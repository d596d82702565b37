/*
 * Loads an image from disk, works out a target size and a source rectangle from the mode string,
 * draws that region scaled into a new bitmap, and saves the result as JPEG. "W" and "H" keep the
 * aspect ratio by deriving the missing side. "Cut" keeps the requested size and crops a centered
 * slice of the original. "HW", or any other value, stretches the whole image to width by height.
 * The source image, bitmap and graphics object are disposed in the finally block once the save has
 * been attempted.
 */
using System;

namespace CoreClassLibrary
{
    public class Image
    {
        /// <summary>
        /// 缩略图生成
        /// mode，h，w
        /// </summary>
        /// <param name="originalImagePath">原图路径</param>
        /// <param name="thumbnailPath">缩略图路径</param>
        /// <param name="mode">HW指定高宽缩放（可能变形）         
        /// W指定宽，高按比例                     
        /// H指定高，宽按比例
        /// Cut指定高宽裁减（不变形）</param>
        public static void MakeThumbnail(string originalImagePath, string thumbnailPath, int width, int height, string mode)
        {
            System.Drawing.Image originalImage = System.Drawing.Image.FromFile(originalImagePath);

            int toWidth = width;
            int toHeight = height;
            // x, y, ow and oh form the source rectangle. They start as the whole image, and only
            // Cut narrows them.
            int x = 0;
            int y = 0;
            int ow = originalImage.Width;
            int oh = originalImage.Height;

            switch (mode)
            {
                case "HW"://指定高宽缩放（可能变形）                
                    break;
                case "W"://指定宽，高按比例                    
                    // Integer math truncates: an 800x600 original with width 200 gives 600*200/800
                    // = 150, and the height argument is ignored.
                    toHeight = originalImage.Height * width / originalImage.Width;
                    break;
                case "H"://指定高，宽按比例

                    // An 800x600 original with height 150 gives 800*150/600 = 200, and the width
                    // argument is ignored.
                    toWidth = originalImage.Width * height / originalImage.Height;
                    break;
                case "Cut"://指定高宽裁减（不变形）                
                    // Compares aspect ratios. If the original is relatively wider than the target,
                    // its width is cropped; otherwise its height is cropped.
                    if ((double)originalImage.Width / (double)originalImage.Height > (double)toWidth / (double)toHeight)
                    {
                        oh = originalImage.Height;
                        // For 800x600 into 100x100: 800/600 > 1, so oh=600, ow=600*100/100=600 and
                        // x=(800-600)/2=100, which takes the centered 600x600 square.
                        ow = originalImage.Height * toWidth / toHeight;
                        y = 0;
                        x = (originalImage.Width - ow) / 2;
                    }
                    else
                    {
                        ow = originalImage.Width;
                        // Here height equals toHeight. For 600x800 into 100x100 this gives ow=600,
                        // oh=600 and y=(800-600)/2=100.
                        oh = originalImage.Width * height / toWidth;
                        x = 0;
                        y = (originalImage.Height - oh) / 2;
                    }
                    break;
                // An unrecognized mode leaves the size as given and the source as the whole image,
                // so it behaves like HW.
                default:
                    break;
            }

            //新建一个bmp图片
            System.Drawing.Image thumbnailImage = new System.Drawing.Bitmap(toWidth, toHeight);

            System.Drawing.Graphics thumbnailG = System.Drawing.Graphics.FromImage(thumbnailImage);
            thumbnailG.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.High;
            thumbnailG.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            thumbnailG.Clear(System.Drawing.Color.Transparent);
            // Maps the pixel source rectangle (x, y, ow, oh) onto the whole destination (0, 0,
            // toWidth, toHeight). This single call does both the scaling and the cropping.
            thumbnailG.DrawImage(originalImage, new System.Drawing.Rectangle(0, 0, toWidth, toHeight), new System.Drawing.Rectangle(x, y, ow, oh), System.Drawing.GraphicsUnit.Pixel);

            try
            {
                //以jpg格式保存缩略图
                thumbnailImage.Save(thumbnailPath, System.Drawing.Imaging.ImageFormat.Jpeg);
            }
            catch(Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Image.FromFile keeps the source file open until the image is disposed, so
                // disposing it here releases that file.
                originalImage.Dispose();
                thumbnailImage.Dispose();
                thumbnailG.Dispose();
            }
        }
    }
}
