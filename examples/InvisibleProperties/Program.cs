// Library example: a class of its own that hides one of its properties from TypeDescriptor
// through InvisiblePropertyTypeDescriptonProvider.
using System;
using System.ComponentModel;
using torneTec.PlatformObjects;

namespace torneTec.Examples
{
    /// <summary>
    /// Channel names InvisiblePropertyTypeDescriptonProvider as its type description provider and
    /// reports through IProvideInvisibleProperty one property, DataBitrate, whose visibility is the
    /// DataBitrateVisible flag. Main lists the properties TypeDescriptor gives for one channel,
    /// clears the flag and lists them again.
    /// </summary>
    [TypeDescriptionProvider(typeof(InvisiblePropertyTypeDescriptonProvider))]
    public class Channel : IProvideInvisibleProperty
    {
        public string Name { get; set; } = "CAN 1";
        public int Bitrate { get; set; } = 500000;
        public int DataBitrate { get; set; } = 2000000;
        public bool DataBitrateVisible { get; set; } = true;

        int IProvideInvisibleProperty.Count => 1;
        /// <summary>
        /// The index is not read: Count reports one name, so the only valid index, 0, gives
        /// DataBitrate.
        /// </summary>
        string IProvideInvisibleProperty.PropertyName(int index) => nameof(DataBitrate);
        bool IProvideInvisibleProperty.IsPropertyVisible(string propertyName) => DataBitrateVisible;
    }

    internal static class Program
    {
        private static void Main()
        {
            var channel = new Channel();
            Print("Before:", channel);
            channel.DataBitrateVisible = false;
            Print("After DataBitrate is made invisible:", channel);
        }

        private static void Print(string title, Channel channel)
        {
            Console.WriteLine(title);
            // GetProperties is given the instance rather than the type, so the provider can answer
            // from this channel's current flag on each call.
            foreach (PropertyDescriptor property in TypeDescriptor.GetProperties(channel))
            {
                Console.WriteLine($"  {property.Name} = {property.GetValue(channel)}");
            }
        }
    }
}
