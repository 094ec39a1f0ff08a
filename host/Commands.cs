// The host example's input: one event a line, as a player (or the device) would give it.
//   frames N | seconds S          run N frames / S seconds of game time
//   wait S                        run frames for S seconds of real time, 60 a second (e.g. while a download runs)
//   call Type.Method [args...]    invoke a handler on the live component of that type (what a button's wiring does);
//                                 a Vector2 argument is written x,y; a component argument (the item a list
//                                 row's toggle hands on) is its index among the live ones of its type
//   button Name                   click the button on the shown object with that name, through the event system
//   press Name | release Name     hold down / let go of the hold button on the shown object with that name
//   swipe Name x,y                a finger touches the shown object with that name and moves by x,y pixels over
//                                 10 frames (a swipe, if far and fast enough); it stays down until release Name
//   trigger Target Other          the engine reports Other's collider entering Target's trigger
//   collide Target Other          the engine reports Target colliding with Other
//   untrigger Target Other        the engine reports Other's collider leaving Target's trigger
//   uncollide Target Other        the engine reports Target and Other no longer touching
//   gui Label                     click the IMGUI control with that label (the design console)
//   enter Label=Value             type or slide Value into the IMGUI field or slider after that label
//   pause | resume                the app goes to the background / comes back
//   url URL                       the device opens the app with a deep link
//   server NAME stop|start        take a replacement server (config, studio, ntp) down or up again
//   video skip|finish             the player closes the videos that follow before their end / watches them to the end
//   show | quit
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;

public class Commands
{
	public void Run(string line)
	{
		var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		string rest = line.Substring(words[0].Length).Trim();
		switch (words[0])
		{
			case "frames":
				Engine.Frames(words.Length > 1 ? int.Parse(words[1]) : 1);
				break;
			case "seconds":
				Engine.Seconds(float.Parse(words[1], CultureInfo.InvariantCulture));
				break;
			case "wait":
				var watch = System.Diagnostics.Stopwatch.StartNew();
				double wait = double.Parse(words[1], CultureInfo.InvariantCulture);
				while (watch.Elapsed.TotalSeconds < wait)
				{
					Engine.Frame();
					System.Threading.Thread.Sleep(16);
				}
				break;
			case "call":
				Call(words[1], words.Skip(2).ToArray());
				// Half a second, so that what the call starts (a dialog closing, a scene loading) is done.
				Engine.Frames(30);
				break;
			case "button":
				// A touch: the event system hands the click to the object's click handlers (the button, its sound).
				Shown(rest).SendMessage("OnPointerClick", new UnityEngine.EventSystems.PointerEventData(null));
				Engine.Frames(2);
				break;
			case "press":
				Shown(rest).SendMessage("OnPointerDown", new UnityEngine.EventSystems.PointerEventData(null));
				Engine.Frames(1);
				break;
			case "swipe":
				var finger = Shown(words[1]);
				var down = new UnityEngine.EventSystems.PointerEventData(null) { position = finger.transform.position };
				finger.SendMessage("OnPointerDown", down);
				var by = (Vector2)Convert(words[2], typeof(Vector2));
				for (int i = 0; i <= 10; i++)
				{
					Engine.Touches(new Touch { fingerId = down.pointerId, position = down.position + by * i / 10 });
					Engine.Frame();
				}
				break;
			case "release":
				Shown(rest).SendMessage("OnPointerUp", new UnityEngine.EventSystems.PointerEventData(null));
				Engine.Frames(1);
				break;
			case "trigger":
				Physics2D.DeliverTriggerEnter(Find(words[1]), Find(words[2]).GetComponent<Collider2D>());
				Engine.Frames(1);
				break;
			case "untrigger":
				Physics2D.DeliverTriggerExit(Find(words[1]), Find(words[2]).GetComponent<Collider2D>());
				Engine.Frames(1);
				break;
			case "collide":
				Physics2D.DeliverCollisionEnter(Find(words[1]), Collision(Find(words[1]), Find(words[2])));
				Engine.Frames(1);
				break;
			case "uncollide":
				Physics2D.DeliverCollisionExit(Find(words[1]), Collision(Find(words[1]), Find(words[2])));
				Engine.Frames(1);
				break;
			case "gui":
			case "enter":
				// The control must be showing: a label that matches nothing would stay pending and act on a later screen.
				string label = words[0] == "gui" ? rest : rest.Substring(0, rest.IndexOf('='));
				if (!GUI.Recorded.Any(r => r.Label == label && (words[0] == "gui" ? r.Kind is "Button" or "Toggle" or "SelectionGrid" : r.Kind is "Label" or "TextField")))
				{
					throw new ArgumentException("no gui control " + label);
				}
				if (words[0] == "gui")
				{
					GUI.ClickNext(label);
				}
				else
				{
					GUI.EnterNext(label, rest.Substring(label.Length + 1));
				}
				Engine.Frames(2);
				break;
			case "pause":
				Engine.Focus(false);
				Engine.Pause(true);
				Engine.Frames(1);
				break;
			case "resume":
				Engine.Pause(false);
				Engine.Focus(true);
				Engine.Frames(1);
				break;
			case "url":
				// The device messages the game's URL handler with the link it was opened with.
				foreach (var handler in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>().Where(b => b.GetType().Name == "AragogBehaviour"))
				{
					handler.SendMessage("HandleURL", rest);
				}
				Engine.Frames(2);
				break;
			case "server":
				if (words[1] == "ntp")
				{
					(words[2] == "stop" ? (Action)Program.Ntp.Stop : Program.Ntp.Start)();
				}
				else if (words[2] == "stop")
				{
					Program.Servers[words[1]].Stop();
				}
				else
				{
					Program.Servers[words[1]].Start();
				}
				break;
			case "video":
				UnityEngine.Advertisements.Advertisement.NextResult = words[1] == "skip" ? UnityEngine.Advertisements.ShowResult.Skipped : UnityEngine.Advertisements.ShowResult.Finished;
				break;
			case "show":
				break;
			case "quit":
				Engine.Quit();
				break;
			default:
				Console.WriteLine("unknown input: " + words[0]);
				break;
		}
	}

	// A live object of that name first: active, and its collider (if it has one) enabled.
	static GameObject Find(string name)
	{
		var found = Engine.RootObjects().SelectMany(go => go.GetComponentsInChildren<Transform>(true)).Select(t => t.gameObject)
			.Where(go => go.name == name).OrderByDescending(go => go.activeInHierarchy && go.GetComponent<Collider2D>()?.enabled != false).FirstOrDefault();
		if (found == null)
		{
			throw new ArgumentException("no object named " + name);
		}
		return found;
	}

	// A touch reaches only an object that is shown.
	static GameObject Shown(string name)
	{
		var found = Find(name);
		if (!found.activeInHierarchy)
		{
			throw new ArgumentException(name + " is not shown");
		}
		return found;
	}

	// A contact as the engine reports it to Target: with the bodies' relative velocity.
	static Collision2D Collision(GameObject target, GameObject other)
	{
		var body = target.GetComponent<Collider2D>()?.attachedRigidbody;
		var otherBody = other.GetComponent<Collider2D>()?.attachedRigidbody;
		var relative = (otherBody != null ? otherBody.velocity : Vector2.zero) - (body != null ? body.velocity : Vector2.zero);
		return new Collision2D(other.GetComponent<Collider2D>(), target.GetComponent<Collider2D>(), relative, new ContactPoint2D(target.transform.position, Vector2.up));
	}

	static void Call(string target, string[] args)
	{
		int dot = target.LastIndexOf('.');
		var type = Scenes.FindType(target.Substring(0, dot)) ?? throw new ArgumentException("no type " + target.Substring(0, dot));
		string methodName = target.Substring(dot + 1);
		var method = type.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
			.FirstOrDefault(m => m.Name == methodName && m.GetParameters().Count(p => !p.IsOptional) <= args.Length && m.GetParameters().Length >= args.Length)
			?? throw new ArgumentException("no method " + target + " taking " + args.Length + " arguments");
		object instance = null;
		if (!method.IsStatic)
		{
			// The newest live one: the dialog on top, the overlay opened last.
			instance = UnityEngine.Object.FindObjectsOfType(type).LastOrDefault() ?? throw new ArgumentException("no live " + type.Name);
		}
		var parameters = method.GetParameters();
		var values = parameters.Select((p, i) => i < args.Length ? Convert(args[i], p.ParameterType) : p.DefaultValue).ToArray();
		var result = method.Invoke(instance, values);
		if (result is System.Collections.IEnumerator routine && instance is MonoBehaviour behaviour)
		{
			behaviour.StartCoroutine(routine);
		}
		else if (method.ReturnType != typeof(void))
		{
			Console.WriteLine("= " + result);
		}
	}

	static object Convert(string text, Type type)
	{
		if (type.IsEnum)
		{
			return Enum.Parse(type, text);
		}
		if (typeof(Component).IsAssignableFrom(type))
		{
			return UnityEngine.Object.FindObjectsOfType(type)[int.Parse(text)];
		}
		if (type == typeof(Vector2))
		{
			var xy = text.Split(',');
			return new Vector2(float.Parse(xy[0], CultureInfo.InvariantCulture), float.Parse(xy[1], CultureInfo.InvariantCulture));
		}
		return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
	}
}
