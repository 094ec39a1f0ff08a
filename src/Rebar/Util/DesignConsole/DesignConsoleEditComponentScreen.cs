/*
 * Builds a design-console screen that lists the public fields and properties of one Unity
 * component and lets the user edit them in place. The constructor uses reflection to wrap each
 * member in a FieldOrProperty, so editors can ignore whether it is a field or a property. OnGUI
 * picks an editor for each visible member in this order: an exact-type entry in FieldEditors, the
 * most derived registered reference base type, the enum editor, or a read-only text line. Numeric
 * and string editors turn the value into text and back through System.Convert, and write to the
 * member only when the parsed value differs. Exceptions from a member are shown in red on that
 * member's line, so the other members still draw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Rebar.Util.DesignConsole {
	public class DesignConsoleEditComponentScreen : DesignConsoleScreen {
		private Component Component;

		/// <summary>
		/// Gives editors one Type/Value/Settable interface over either a field or a property of the
		/// bound component.
		/// </summary>
		public abstract class FieldOrProperty {
			public FieldOrProperty(Component component, MemberInfo info) {
				this.Component = component;
				this.MemberInfo = info;
			}

			public Component Component { get; private set; }
			public MemberInfo MemberInfo { get; private set; }
			public string Name { get { return this.MemberInfo.Name; } }
			public abstract Type Type { get; }
			public abstract object Value { get; set; }
			public abstract bool Settable { get; }
		}

		private class ActuallyField : FieldOrProperty {
			FieldInfo field;

			public ActuallyField(Component component, FieldInfo info) : base(component, info) {
				this.field = info;
			}

			public override Type Type { get { return this.field.FieldType; } }
			public override object Value { get { return this.field.GetValue(this.Component); } set { this.field.SetValue(this.Component, value); } }
			/// <summary>
			/// Every field counts as settable; only properties check for a setter.
			/// </summary>
			public override bool Settable { get { return true; } }
		}

		private class ActuallyProperty : FieldOrProperty {
			PropertyInfo property;

			public ActuallyProperty(Component component, PropertyInfo info) : base(component, info) {
				this.property = info;
			}

			public override Type Type { get { return this.property.PropertyType; } }
			public override object Value { get { return this.property.GetValue(this.Component, null); } set { this.property.SetValue(this.Component, value, null); } }
			/// <summary>
			/// GetSetMethod() with no arguments returns only a public setter, so a property with a
			/// private setter is shown read-only.
			/// </summary>
			public override bool Settable { get { return this.property.GetSetMethod() != null; } }
		}

		private List<FieldOrProperty> members = new List<FieldOrProperty>();

		/// <summary>
		/// The title is the object name, a colon and the type name, e.g. "Player:Health".
		/// GetFields() and GetProperties() with no flags return public members, inherited ones
		/// included. Fields are listed before properties, and the list is fixed here, so later
		/// changes to the type are not picked up.
		/// </summary>
		public DesignConsoleEditComponentScreen(Component component) : base(component.gameObject.name + ":" + component.GetType().Name) {
			this.Component = component;

			var fields = component.GetType().GetFields();
			var properties = component.GetType().GetProperties();
			foreach (var field in fields) {
				this.members.Add(new ActuallyField(component, field));
			}
			foreach (var prop in properties) {
				this.members.Add(new ActuallyProperty(component, prop));
			}

			// OnGUI matches hidden names by name alone, so a component's own member that shares
			// one of these names is hidden as well.
			this.HiddenNames.UnionWith(DefaultHiddenNames);
		}
		static readonly string[] DefaultHiddenNames = new [] {
			"rigidbody",
			"rigidbody2D",
			"camera",
			"light",
			"animation",
			"constantForce",
			"renderer",
			"audio",
			"guiText",
			"networkView",
			"guiElement",
			"guiTexture",
			"collider",
			"collider2D",
			"hingeJoint",
			"particleEmitter",
			"particleSystem",
		};

		HashSet<string> HiddenNames = new HashSet<string>();

		/// <summary>
		/// Draws the control for one member and writes any change back through member.Value.
		/// </summary>
		public delegate void FieldEditor(DesignConsoleDisplayer displayer, DesignConsoleEditComponentScreen screen, FieldOrProperty member);

		/// <summary>
		/// Value-type keys only match a member of exactly that type. Reference-type keys also cover
		/// subclasses through the search in OnGUI.
		/// </summary>
		public static readonly Dictionary<Type, FieldEditor> FieldEditors = new Dictionary<Type, FieldEditor>() {
			{
				typeof(bool),
				(displayer, screen, member) => {
					var currentValue = (bool)member.Value;
					var readValue = DesignConsoleToggleControl.DisplayOnce(member.Name, currentValue);
					// The setter runs only when the toggle actually changes, so setters with side
					// effects are not called on every pass.
					if (readValue != currentValue) {
						member.Value = readValue;
					}
				}
			},
			{
				typeof(string),
				(displayer, screen, member) => {
					StringConvertibleTextFieldFieldEditor<string>(displayer, screen, member);
				}
			},
			{
				typeof(byte),
				(displayer, screen, member) => {
					StringConvertibleTextFieldFieldEditor<byte>(displayer, screen, member);
				}
			},
			{
				typeof(char),
				(displayer, screen, member) => {
					StringConvertibleTextFieldFieldEditor<char>(displayer, screen, member);
				}
			},
			{
				typeof(decimal),
				(displayer, screen, member) => {
					StringConvertibleTextFieldFieldEditor<decimal>(displayer, screen, member);
				}
			},
			{
				typeof(double),
				(displayer, screen, member) => {
					StringConvertibleTextFieldFieldEditor<double>(displayer, screen, member);
				}
			},
			{
				typeof(short),
				(displayer, screen, member) => {
					StringConvertibleTextFieldFieldEditor<short>(displayer, screen, member);
				}
			},
			{
				typeof(int),
				(displayer, screen, member) => {
					StringConvertibleTextFieldFieldEditor<int>(displayer, screen, member);
				}
			},
			{
				typeof(long),
				(displayer, screen, member) => {
					StringConvertibleTextFieldFieldEditor<long>(displayer, screen, member);
				}
			},
			{
				typeof(sbyte),
				(displayer, screen, member) => {
					StringConvertibleTextFieldFieldEditor<sbyte>(displayer, screen, member);
				}
			},
			{
				typeof(float),
				(displayer, screen, member) => {
					StringConvertibleTextFieldFieldEditor<float>(displayer, screen, member);
				}
			},
			{
				typeof(ushort),
				(displayer, screen, member) => {
					StringConvertibleTextFieldFieldEditor<ushort>(displayer, screen, member);
				}
			},
			{
				typeof(uint),
				(displayer, screen, member) => {
					StringConvertibleTextFieldFieldEditor<uint>(displayer, screen, member);
				}
			},
			{
				typeof(ulong),
				(displayer, screen, member) => {
					StringConvertibleTextFieldFieldEditor<ulong>(displayer, screen, member);
				}
			},
		};

		public override void OnGUI(DesignConsoleDisplayer displayer) {
			// Unity's bool conversion on a Component is false once the component has been
			// destroyed.
			if (this.Component) {
				foreach (var member in this.members) {
					if (this.HiddenNames.Contains(member.Name)) {
						continue;
					}

					try {
						FieldEditor fieldEditor = this.DefaultFieldEditor;
						// A read-only member skips the lookup and keeps DefaultFieldEditor, which
						// shows it as "name=value" text.
						bool hasDedicatedFieldEditor = member.Settable && FieldEditors.TryGetValue(member.Type, out fieldEditor);
						if (member.Settable && !hasDedicatedFieldEditor) {
							fieldEditor = this.DefaultFieldEditor;
							// Search for inherited field editors.
							if (!member.Type.IsValueType) {
								// A registered key replaces the current choice only if it derives
								// from it, so the most derived match wins whatever order the
								// dictionary yields. For example, with keys object and B, where B
								// is a base of the member type, B is picked whether object is seen
								// first or last.
								Type desiredInheritor = null;
								foreach (var pair in FieldEditors) {
									var fieldEditorType = pair.Key;
									if (fieldEditorType.IsValueType) {
										continue;
									}
									if (fieldEditorType.IsAssignableFrom(member.Type)) {
										if (desiredInheritor == null || desiredInheritor.IsAssignableFrom(fieldEditorType)) {
											desiredInheritor = fieldEditorType;
										}
									}
								}
								if (desiredInheritor != null) {
									fieldEditor = FieldEditors[desiredInheritor];
								}
							} else if (member.Type.IsEnum) {
								fieldEditor = this.EnumFieldEditor;
							}
						}

						fieldEditor(displayer, this, member);
					} catch(System.Exception e) {
						// The member's line shows the exception message in red using rich-text
						// color tags.
						DesignConsoleTextControl.DisplayOnce(member.Name + "=<color=\"red\">" + e.Message + "</color>");
					}
				}
			} else {
				DesignConsoleTextControl.DisplayOnce("The component you were editing has been destroyed. Your current configuration was lost.");
			}
		}
		void DefaultFieldEditor(DesignConsoleDisplayer displayer, DesignConsoleEditComponentScreen screen, FieldOrProperty member) {
			DesignConsoleTextControl.DisplayOnce(member.Name + "=" + member.Value);
		}
		void EnumFieldEditor(DesignConsoleDisplayer displayer, DesignConsoleEditComponentScreen screen, FieldOrProperty member) {
			var names = System.Enum.GetNames(member.Type);

			// Enums with up to three names get an inline grid. Larger ones show a button that
			// opens a sub-screen.
			if (names.Length <= 3) {
				object[] values;
				int selectedIndex;
				SetupEnumSelectionGrid(ref names, out values, out selectedIndex, member);

				var valueIndex = DesignConsoleSelectionGridControl.DisplayOnce(member.Name, selectedIndex, names);
				// valueIndex indexes the values array from SetupEnumSelectionGrid, which may
				// include an extra entry for an undefined current value.
				if (valueIndex != selectedIndex) {
					member.Value = values[valueIndex];
				}
			} else {
				if (DesignConsoleButtonControl.DisplayOnce(member.Name + "=" + member.Value)) {
					var sub = new DesignConsoleScreen("Edit " + member.Name);
					object[] values;
					int selectedIndex;
					SetupEnumSelectionGrid(ref names, out values, out selectedIndex, member);

					// The callback captures member and values, so it writes to the component
					// later, when a choice is made on the pushed screen.
					sub.AddSelectionGrid(null, selectedIndex, names, (newIndex) => {
						member.Value = values[newIndex];
					}, 3);
					displayer.PushScreen(sub);
				}
			}
		}
		/// <summary>
		/// If the current value is not one of the enum's defined values, it is appended to both
		/// arrays and selected. Example: names A,B with values 0,1 and a current value of 3 give
		/// names [A,B,"3"], values [A,B,3] and selectedIndex 2.
		/// </summary>
		void SetupEnumSelectionGrid(ref string[] names, out object[] values, out int selectedIndex, FieldOrProperty member) {
			values = System.Enum.GetValues(member.Type).Cast<object>().ToArray();
			var currentValue = member.Value;
			selectedIndex = System.Array.IndexOf(values, currentValue);
			if (selectedIndex == -1) {
				selectedIndex = names.Length;
				System.Array.Resize(ref names, names.Length + 1);
				names[selectedIndex] = currentValue.ToString();
				System.Array.Resize(ref values, names.Length);
				values[selectedIndex] = currentValue;
			}
		}

		/// <summary>
		/// The field shows the current value as text. On a pass where the text converts to a
		/// different value, it is written back. If conversion throws, for example "12a" for int or
		/// 300 for byte, the exception is logged and the member keeps its value.
		/// </summary>
		static void StringConvertibleTextFieldFieldEditor<T>(DesignConsoleDisplayer displayer, DesignConsoleEditComponentScreen screen, FieldOrProperty member) where T : IEquatable<T> {
			var currentValue = (T)member.Value;
			var textValue = DesignConsoleTextFieldControl.DisplayOnce(member.Name, StringUtil.SafeToString(currentValue));
			try {
				T convertedValue;
				// For reference types (string here), the literal text "null" stores null instead
				// of the four-letter string.
				if (!typeof(T).IsValueType && textValue == "null") {
					convertedValue = default(T);
				} else {
					convertedValue = (T)System.Convert.ChangeType(textValue, typeof(T));
				}

				// Value types compare with IEquatable<T>.Equals. Reference types use
				// object.Equals, which also handles a null current value.
				if (typeof(T).IsValueType) {
					if (!convertedValue.Equals(currentValue)) {
						member.Value = convertedValue;
					}
				} else {
					if (!object.Equals(convertedValue, currentValue)) {
						member.Value = convertedValue;
					}
				}
			}
			catch(Exception e) {
				Debug.LogException(e);
			}
		}
	}
}
