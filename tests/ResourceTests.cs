/*
 * Reads resources embedded in the test assembly, found either through an Assembly or through a
 * type in it, as a composed name, text, a stream or an image; a missing resource gives null
 * instead of an exception.
 */
using System.Reflection;
using ZenraTra.Config;

namespace ZenraTra.Config.Tests
{
    public class ResourceTests
    {
        [Fact]
        public void ResourcesComeFromTheAskedAssembly()
        {
            Assembly asm = typeof(ResourceTests).Assembly;
            // The resource name joins the root name, the folder and the file name with dots.
            Assert.Equal("ZenraTra.Config.Tests.Images.logo.png", UtilitySerializer.ResourceName("ZenraTra.Config.Tests", "logo.png", "Images"));
            Assert.Equal("hello from the tests\n", UtilitySerializer.GetResourceString(typeof(ResourceTests), "Resources.hello.txt"));
            Assert.Null(UtilitySerializer.GetResourceString(asm, "Resources.missing.txt"));
            using (Stream stream = UtilitySerializer.GetResourceStream(typeof(ResourceTests), "Resources.red.png"))
                Assert.Equal(73, stream.Length);

            using (System.Drawing.Image img = UtilitySerializer.GetImageByName(asm, "Resources", "red.png"))
            {
                // The embedded image is 3 pixels wide and 2 high.
                Assert.Equal(3, img.Width);
                Assert.Equal(2, img.Height);
            }
            Assert.Null(UtilitySerializer.GetImageByName(typeof(ResourceTests), "Resources", "missing.png"));
        }
    }
}
