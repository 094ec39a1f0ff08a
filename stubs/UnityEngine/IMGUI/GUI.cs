// The engine stand-in: immediate-mode GUI (GUI, GUILayout, styles). Nothing is drawn; each control
// drawn in a frame is recorded in GUI.Recorded as (kind, label). Input comes from the host or a test:
// GUI.ClickNext(label) clicks the next Button/Toggle/SelectionGrid entry drawn with that label;
// GUI.EnterNext(label, value) gives the next TextField or HorizontalSlider drawn right after a
// Label with that text (or a TextField showing that text) the value typed or slid to.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>One control drawn: its kind ("Button", "Toggle", "Label", "TextField", "Slider",
	/// "SelectionGrid", "Box", "Window") and its text.</summary>
	public readonly record struct GUIRecord(string Kind, string Label);

	public static class GUI
	{
		static readonly List<GUIRecord> s_Recorded = new List<GUIRecord>();
		static readonly List<string> s_Clicks = new List<string>();
		static readonly List<KeyValuePair<string, string>> s_Entries = new List<KeyValuePair<string, string>>();
		static string s_LastLabel;
		static int s_Frame = -1;
		static GUISkin s_Skin;

		public static GUISkin skin
		{
			get { return s_Skin ?? (s_Skin = new GUISkin()); }
		}

		public static Color color = Color.white;
		public static bool enabled = true;

		/// <summary>The controls drawn in the current frame, in order.</summary>
		public static List<GUIRecord> Recorded
		{
			get { lock (s_Recorded) { NewFrame(); return new List<GUIRecord>(s_Recorded); } }
		}

		/// <summary>The next Button, Toggle or SelectionGrid entry drawn with this label is clicked.</summary>
		public static void ClickNext(string label)
		{
			lock (s_Recorded)
				s_Clicks.Add(label);
		}

		internal static void ResetState()
		{
			lock (s_Recorded)
			{
				s_Recorded.Clear();
				s_Clicks.Clear();
				s_Entries.Clear();
				s_LastLabel = null;
				s_Frame = -1;
			}
		}

		/// <summary>The next TextField or HorizontalSlider drawn after a Label with this text (or a
		/// TextField showing this text) answers this value.</summary>
		public static void EnterNext(string label, string value)
		{
			lock (s_Recorded)
				s_Entries.Add(new KeyValuePair<string, string>(label, value));
		}

		static void NewFrame()
		{
			if (s_Frame != Time.frameCount)
			{
				s_Frame = Time.frameCount;
				s_Recorded.Clear();
			}
		}

		internal static void Record(string kind, string label)
		{
			lock (s_Recorded)
			{
				NewFrame();
				s_Recorded.Add(new GUIRecord(kind, label ?? ""));
				s_LastLabel = kind == "Label" ? label : null;
			}
		}

		// Records the field and answers the value entered for it, if any (the label before it, or its text, names it).
		internal static string RecordEntry(string kind, string shown)
		{
			string label;
			lock (s_Recorded)
				label = s_LastLabel;
			Record(kind, shown);
			lock (s_Recorded)
			{
				int i = s_Entries.FindIndex(e => (label != null && e.Key == label) || (kind == "TextField" && e.Key == shown));
				if (i < 0 || !enabled)
					return null;
				string value = s_Entries[i].Value;
				s_Entries.RemoveAt(i);
				return value;
			}
		}

		// Records the control and answers whether a pending click names it.
		internal static bool RecordClickable(string kind, string label)
		{
			Record(kind, label);
			lock (s_Recorded)
				return enabled && s_Clicks.Remove(label ?? "");
		}

		public delegate void WindowFunction(int id);

		public static void Label(Rect position, string text) { Record("Label", text); }

		public static void Box(Rect position, string text) { Record("Box", text); }

		public static Rect Window(int id, Rect clientRect, WindowFunction func, string text)
		{
			Record("Window", text);
			func(id);
			return clientRect;
		}

		internal static int SelectionGrid(int selected, string[] texts)
		{
			int result = selected;
			for (int i = 0; i < texts.Length; i++)
				if (RecordClickable("SelectionGrid", texts[i]))
					result = i;
			return result;
		}
	}

	public sealed class GUILayoutOption
	{
	}

	public static class GUILayout
	{
		public static GUILayoutOption Width(float width) { return new GUILayoutOption(); }
		public static GUILayoutOption Height(float height) { return new GUILayoutOption(); }
		public static GUILayoutOption ExpandWidth(bool expand) { return new GUILayoutOption(); }

		public static void BeginHorizontal(params GUILayoutOption[] options) { }
		public static void EndHorizontal() { }
		public static void BeginVertical(params GUILayoutOption[] options) { }
		public static void EndVertical() { }
		public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { return scrollPosition; }
		public static void EndScrollView() { }

		public static void Label(string text, params GUILayoutOption[] options) { GUI.Record("Label", text); }
		public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { GUI.Record("Label", text); }
		public static void Box(string text, params GUILayoutOption[] options) { GUI.Record("Box", text); }

		public static bool Button(string text, params GUILayoutOption[] options) { return GUI.RecordClickable("Button", text); }
		public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) { return GUI.RecordClickable("Button", text); }

		public static bool Toggle(bool value, string text, GUIStyle style, params GUILayoutOption[] options) { return GUI.RecordClickable("Toggle", text) ? !value : value; }

		public static string TextField(string text, params GUILayoutOption[] options)
		{
			return GUI.RecordEntry("TextField", text) ?? text;
		}

		public static string TextField(string text, GUIStyle style, params GUILayoutOption[] options)
		{
			return TextField(text, options);
		}

		public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options)
		{
			string entered = GUI.RecordEntry("Slider", value.ToString(System.Globalization.CultureInfo.InvariantCulture));
			float result;
			if (entered == null || !float.TryParse(entered, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out result))
				return value;
			return Mathf.Clamp(result, Mathf.Min(leftValue, rightValue), Mathf.Max(leftValue, rightValue));
		}

		public static int SelectionGrid(int selected, string[] texts, int xCount, params GUILayoutOption[] options)
		{
			return GUI.SelectionGrid(selected, texts);
		}
	}

	public class RectOffset
	{
		public RectOffset() { }

		public RectOffset(int left, int right, int top, int bottom)
		{
			this.left = left;
			this.right = right;
			this.top = top;
			this.bottom = bottom;
		}

		public int left, right, top, bottom;
	}

	public class GUIStyle
	{
		public GUIStyle() { }

		public GUIStyle(GUIStyle other)
		{
			name = other.name;
			fontSize = other.fontSize;
			alignment = other.alignment;
			margin = new RectOffset(other.margin.left, other.margin.right, other.margin.top, other.margin.bottom);
		}

		public string name = "";
		public int fontSize;
		public TextAnchor alignment;
		public RectOffset margin = new RectOffset();
	}

	public class GUISkin : Object
	{
		public GUIStyle label = new GUIStyle { name = "label" };
		public GUIStyle button = new GUIStyle { name = "button" };
		public GUIStyle toggle = new GUIStyle { name = "toggle" };
		public GUIStyle box = new GUIStyle { name = "box" };
		public GUIStyle textField = new GUIStyle { name = "textfield" };
		public GUIStyle horizontalSlider = new GUIStyle { name = "horizontalslider" };
		public GUIStyle window = new GUIStyle { name = "window" };
	}
}
