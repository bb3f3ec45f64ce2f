// Stand-in for PiWeb's Zenlelio.WELVIREL.PiWeb.Common.Localization.LocalizableEnumConverter (outside code), written from its callers in src/.
namespace Zenlelio.WELVIREL.PiWeb.Common.Localization
{
	using System;
	using System.ComponentModel;
	using System.Globalization;

	/// <summary>
	/// Shows enum values by the text of the resource "{EnumName}_{Value}" of the enum type (see <see cref="ResourceHelper"/>),
	/// or by the value's name when there is none; reads such texts back.
	/// </summary>
	public class LocalizableEnumConverter : EnumConverter
	{
		public LocalizableEnumConverter(Type type) : base(type)
		{
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			if (destinationType == typeof(string) && value != null && EnumType.IsInstanceOfType(value))
				return GetText(value);

			return base.ConvertTo(context, culture, value, destinationType);
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			if (value is string text)
			{
				foreach (var candidate in Enum.GetValues(EnumType))
				{
					if (string.Equals(GetText(candidate), text, StringComparison.CurrentCultureIgnoreCase))
						return candidate;
				}
			}

			return base.ConvertFrom(context, culture, value);
		}

		private string GetText(object value)
		{
			var name = value.ToString();
			var key = EnumType.Name + "_" + name;
			var text = ResourceHelper.Get(EnumType, key);
			return text == key ? name : text;
		}
	}
}
