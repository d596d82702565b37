/*
 * Checks the static helpers for JSON, DES, MD5, script snippets and thumbnails through round trips
 * and known outputs. Each helper is called either through its ToolBox or Encryption facade or
 * through its own class. The tests share no state apart from the temporary files that the
 * thumbnail theory writes.
 */
using System;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization;
using Xunit;

namespace CoreClassLibrary.Tests
{
    /// <summary>
    /// Type for the JSON round trip; its two members are marked DataMember so the serializer
    /// includes them.
    /// </summary>
    [DataContract]
    public class Order
    {
        [DataMember] public string Name { get; set; }
        [DataMember] public int Count { get; set; }
    }

    public class SecurityAndTextTests
    {
        [Fact]
        public void Json_RoundTrip()
        {
            string json = JSONConvert.ToJSONStr(new Order { Name = "茶", Count = 2 });
            // Members come out in alphabetical order, Count before Name, and the non-ASCII name is
            // written as is, not escaped.
            Assert.Equal("{\"Count\":2,\"Name\":\"茶\"}", json);
            Order order = JSONConvert.JSONToObj<Order>("{\"Name\":\"x\",\"Count\":5}");
            Assert.Equal("x", order.Name);
            Assert.Equal(5, order.Count);
        }

        [Fact]
        public void Des_EncryptsAndDecryptsWithAnEightCharacterKey()
        {
            string secret = Encryption.DES.Encrypt("hello 中文", "abcdefgh");
            // Decoding and re-encoding gives back the same text only if the output is valid
            // Base64.
            Assert.Equal(secret, Convert.ToBase64String(Convert.FromBase64String(secret)));
            // Changing a single key character changes the ciphertext.
            Assert.NotEqual(secret, Encryption.DES.Encrypt("hello 中文", "abcdefgi"));
            Assert.Equal("hello 中文", Encryption.DES.Decrypt(secret, "abcdefgh"));
        }

        [Fact]
        public void Des_RefusesAKeyThatIsNotEightCharacters()
        {
            // A seven- or nine-character key throws a plain Exception with this message on both
            // encrypt and decrypt.
            Assert.Equal("密钥必须为8位！", Assert.Throws<Exception>(() => DESEncryption.Encrypt("x", "abcdefg")).Message);
            Assert.Equal("密钥必须为8位！", Assert.Throws<Exception>(() => DESEncryption.Decrypt("x", "abcdefghi")).Message);
        }

        [Fact]
        public void Md5_In32And16Characters()
        {
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Encryption.MD5.MdFiveMethod("abc", MD5Encryption.encryptMode.Code32));
            // The 16-character form is the middle of the 32-character digest, characters 8 to 23.
            Assert.Equal("3cd24fb0d6963f7d", Encryption.MD5.MdFiveMethod("abc", MD5Encryption.encryptMode.Code16));
        }

        [Fact]
        public void GenJs_BuildsScriptsWithEncodedMessages()
        {
            Assert.Equal("<script language=JavaScript>go();</script>", ToolBox.Script.GenJsCode("go();"));
            Assert.Equal("<script language=JavaScript>alert('a\\u0027b\\u003c/script\\u003e');</script>", ScriptToolBox.GenJsMsg("a'b</script>"));
            Assert.Equal("<script language=JavaScript>alert('');location.href = 'x.aspx';</script>", ScriptToolBox.GenJsMsg(null, "x.aspx"));
        }

        /// <summary>
        /// The source is 200×100. W and H keep the 2:1 ratio, so width 50 gives height 25 and
        /// height 20 gives width 40. HW and Cut both yield 50×50.
        /// </summary>
        [Theory]
        [InlineData("HW", 50, 50, 50, 50)]
        [InlineData("W", 50, 0, 50, 25)]
        [InlineData("H", 0, 20, 40, 20)]
        [InlineData("Cut", 50, 50, 50, 50)]
        public void MakeThumbnail_InEachMode(string mode, int width, int height, int expectedWidth, int expectedHeight)
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            string original = Path.Combine(dir, "original.png"), thumbnail = Path.Combine(dir, "thumb.jpg");
            // The left half is red and the right half blue, so the edge pixels show whether the
            // thumbnail still spans both halves.
            using (Bitmap image = new Bitmap(200, 100))
            {
                using (Graphics g = Graphics.FromImage(image))
                {
                    g.FillRectangle(Brushes.Red, 0, 0, 100, 100);
                    g.FillRectangle(Brushes.Blue, 100, 0, 100, 100);
                }
                image.Save(original, System.Drawing.Imaging.ImageFormat.Png);
            }
            Image.MakeThumbnail(original, thumbnail, width, height, mode);
            using (Bitmap thumb = new Bitmap(thumbnail))
            {
                Assert.Equal(new Size(expectedWidth, expectedHeight), thumb.Size);
                // Samples two pixels in from each edge at mid height; the left must be strongly
                // red and the right strongly blue.
                Assert.True(thumb.GetPixel(2, expectedHeight / 2).R > 200);
                Assert.True(thumb.GetPixel(expectedWidth - 3, expectedHeight / 2).B > 200);
            }
        }
    }
}
