/*
 * Chooses an instrument kind for a key prototype and builds the matching control.
 * GetInstrumentTypeForKeyPrototype tries the prototype's ControlType first, then a RangeList for a
 * pop-up or Suggestions for a combo box, then a fallback by value Kind; GetInstrumentOfType turns
 * that kind into a new control. The tableNested flag rules out the image, text and combo box
 * editors inside tables and turns arrays into CustomPlist. The private constructor leaves only the
 * static members usable.
 */
using System;
using brireBex.Prototype;

namespace brireBex.Instruments
{
	class InstrumentFactory
	{
		private InstrumentFactory()
		{

		}

		internal enum Types
		{
			AppSelector,
			Array,
			Boolean,
			ComboBox,
			CustomPlist,
			Data,
			Image,
			PopUpButton,
			String,
			Text,
			NonEditingText,
			NotSupported,
		}

		/// <summary>
		/// Types with no case of their own, NotSupported and String, fall to StringInstrument.
		/// </summary>
		internal static Instrument GetInstrumentOfType(Types type)
		{
			switch (type)
			{
				case Types.AppSelector:
					return new Instruments.AppSelectorInstrument();

				case Types.Array:
					return new ArrayInstrument();

				case Types.Boolean:
					return new BooleanInstrument();

				case Types.ComboBox:
					return new ComboBoxInstrument();

				case Types.CustomPlist:
					return new CustomPlistInstrument();

				case Types.Data:
					return new DataInstrument();

				case Types.Image:
					return new Instruments.ImageInstrument();

				case Types.PopUpButton:
					return new PopUpButtonInstrument();

				case Types.Text:
					return new Instruments.TextInstrument();

				case Types.NonEditingText:
					return new NonEditingTextInstrument();

				default:
					return new StringInstrument();
			}
		}

		/// <summary>
		/// A ControlType whose check fails breaks out to the later rules instead of returning; for
		/// example "image" with a string kind goes on to RangeList, Suggestions and finally the
		/// String fallback.
		/// </summary>
		internal static Types GetInstrumentTypeForKeyPrototype(PFMKeyPrototype prototype, bool tableNested)
		{
			switch (prototype.ControlType)
			{
				case "string":
					if (TextBasedInstrument.IsSupportingPropertyOfKind(prototype.Kind, prototype.TypeAdapter))
						return Types.String;
					break;

				case "boolean":
					if (BooleanInstrument.IsSupportingPropertyOfKind(prototype.Kind, prototype.TypeAdapter))
						return Types.Boolean;
					break;

				case "image":
					if (prototype.Kind == PFMKeyPrototype.Kinds.data)
					{
						if (!tableNested)
							return Types.Image;
					}

					break;

				case "bundle-id":
					if (prototype.Kind == PFMKeyPrototype.Kinds.@string)
						return Types.AppSelector;
					break;

				case "text":
					if (prototype.Kind == PFMKeyPrototype.Kinds.@string)
					{
						if (!tableNested)
							return Types.Text;
					}
					break;
			}

			// RangeList is checked before Suggestions, so a key with both gets a pop-up button.
			if (prototype.RangeList != null)
				return Types.PopUpButton;

			if (prototype.Suggestions != null)
			{
				if (TextBasedInstrument.IsSupportingPropertyOfKind(prototype.Kind, prototype.TypeAdapter) && !tableNested)
					return Types.ComboBox;
			}

			// Plop the fallback
			switch (prototype.Kind)
			{
				case PFMKeyPrototype.Kinds.@string:
					return Types.String;

				case PFMKeyPrototype.Kinds.boolean:
					return Types.Boolean;

				case PFMKeyPrototype.Kinds.integer:
					return Types.String;

				case PFMKeyPrototype.Kinds.real:
					return Types.String;

				case PFMKeyPrototype.Kinds.data:
					return Types.Data;

				case PFMKeyPrototype.Kinds.array:
					if (tableNested)
						return Types.CustomPlist;
					else
						return Types.Array;

				case PFMKeyPrototype.Kinds.dictionary:
					return Types.CustomPlist;

				case PFMKeyPrototype.Kinds.date:
					// Dates pass a null type adapter; when unsupported they fall through to
					// NotSupported, which GetInstrumentOfType still builds as a StringInstrument.
					if (TextBasedInstrument.IsSupportingPropertyOfKind(prototype.Kind, null))
						return Types.String;

					break;
			}

			return Types.NotSupported;
		}

		/// <summary>
		/// Only String and Text count here; NonEditingText does not, even though its control
		/// derives from TextBasedInstrument.
		/// </summary>
		public static bool IsTextBasedInstrumentType(Types instrumentType)
		{
			return
				instrumentType == Types.String ||
				instrumentType == Types.Text;
		}
	}
}
