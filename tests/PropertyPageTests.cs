/*
 * Checks how the platform's settings appear in a property grid, read through TypeDescriptor.
 * Display names, descriptions and categories must match the project's resource strings. A type
 * that uses InvisiblePropertyTypeDescriptonProvider must drop the properties its
 * IProvideInvisibleProperty members mark as invisible.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Resources;
using torneTec.PlatformObjects;
using Xunit;

namespace torneTec.Tests
{
    public class PropertyPageTests
    {
        [Fact]
        public void SettingsTextsComeFromTheProjectResources()
        {
            var platform = new XcpOnCanPlatform();
            var resources = new ResourceManager(XcpOnCanPlatform.ResourcesNamespace, typeof(XcpOnCanPlatform).Assembly);
            var settings = TypeDescriptor.GetProperties(platform.XCPonCANSettings);

            Assert.Equal(resources.GetString("XCP_PLATFORM_MAXDLCREQU_DISPLAYNAME"), settings["MAX_DLC_REQUIRED"].DisplayName);
            Assert.Equal(resources.GetString("XCP_PLATFORM_CANSLAVEID_DESCRIPTION"), settings["SlaveIdentifierForGrid"].Description);
            Assert.Equal(resources.GetString(XcpOnCanPlatform.CatXcpCanSettings), TypeDescriptor.GetProperties(platform)["XCPonCANSettings"].Category);
            Assert.Equal(resources.GetString("XCP_START_UNPLUGGED_NAME"), TypeDescriptor.GetProperties(platform.GeneralSettings)["StartUnplugged"].DisplayName);
        }

        /// <summary>
        /// Count and PropertyName list the properties to ask about, and IsPropertyVisible decides
        /// for each. Hidden is listed and invisible, NamedButVisible is listed but visible, and
        /// Shown is never listed, so only Hidden is removed.
        /// </summary>
        [TypeDescriptionProvider(typeof(InvisiblePropertyTypeDescriptonProvider))]
        public class Sample : IProvideInvisibleProperty
        {
            public int Shown { get; set; }
            public int Hidden { get; set; }
            public int NamedButVisible { get; set; }

            public int Count => 2;
            public string PropertyName(int index) => index == 0 ? "Hidden" : "NamedButVisible";
            public bool IsPropertyVisible(string propertyName) => propertyName != "Hidden";
        }

        [Fact]
        public void InvisiblePropertiesAreLeftOutAndNoInstanceGivesNone()
        {
            var names = TypeDescriptor.GetProperties(new Sample()).Cast<PropertyDescriptor>().Select(p => p.Name).OrderBy(n => n);
            // Count appears as well, since it is a public property of Sample.
            Assert.Equal(new[] { "Count", "NamedButVisible", "Shown" }, names);

            var filtered = TypeDescriptor.GetProperties(new Sample(), new Attribute[] { BrowsableAttribute.Yes });
            Assert.Null(filtered["Hidden"]);
            Assert.NotNull(filtered["Shown"]);

            // Asked for the type instead of an instance, the provider returns no properties at
            // all.
            Assert.Empty(TypeDescriptor.GetProperties(typeof(Sample)));
        }
    }
}
