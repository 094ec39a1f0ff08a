/*
 * Edits one DateTime with sliders for year down to second plus preset buttons, and writes each
 * change through Setter at once. OnGUI reads the value through Getter every frame and applies the
 * sliders in order from year to second, so later sliders see the adjusted date. The result is
 * stored in lastSetValue. When the screen is built from a plain value, Getter returns
 * lastSetValue, so the screen keeps its own copy between frames.
 */
using System;
using Rebar;
using Rebar.Util;
using Rebar.Util.DesignConsole;
using UnityEngine;

public partial class DesignConsoleEditDateTimeScreen : DesignConsoleScreen
{
	/// <summary>
	/// Lets a caller hand over a DateTime field by ref, so this screen can read it and assign it
	/// directly.
	/// </summary>
	public delegate void DateTimeReferenceCallback( ref DateTime value );

	private DateTime lastSetValue;
	private Func<DateTime> Getter;
	private Action<DateTime> Setter;

	/// <summary>
	/// Year slider bounds start three years either side of the current year and widen to include
	/// any value that is read.
	/// </summary>
	int minYear;
	int maxYear;

	private readonly string[] MonthNames = new string[]{"Jan","Feb","Mar","April","May","June","July","Aug","Sept","Oct","Nov","Dec"};

	System.Globalization.GregorianCalendar calendar = new System.Globalization.GregorianCalendar();

    public DesignConsoleEditDateTimeScreen( DateTime value, Action<DateTime> setter, string title ) : base( title )
    {
		this.Getter = () => lastSetValue;
		this.Setter = setter;
        this.lastSetValue = value;

		FinishInitialize();
    }

    public DesignConsoleEditDateTimeScreen( Func<DateTime> getter, Action<DateTime> setter, string title ) : base( title )
	{
		this.Getter = getter;
		this.Setter = setter;

		FinishInitialize();
	}

	/// <summary>
	/// Edits the field that getReference hands over by ref, read and written in place.
	/// </summary>
	public DesignConsoleEditDateTimeScreen( Action<DateTimeReferenceCallback> getReference, string title )
		: this( () => { DateTime read = default( DateTime ); getReference( ( ref DateTime value ) => read = value ); return read; },
			written => getReference( ( ref DateTime value ) => value = written ), title )
	{
	}

	/// <summary>
	/// Returns a click handler, so each click builds a fresh screen that rereads the field.
	/// </summary>
	public static DesignConsoleButtonControl.ClickWithParameters PushEditDateTimeScreen( Action<DateTimeReferenceCallback> getReference, string title = "Edit DateTime" )
	{
	    return param => param.Displayer.PushScreen( new DesignConsoleEditDateTimeScreen( getReference, title ) );
	}

	private void FinishInitialize()
	{
		minYear = DateTime.Now.Year - 3;
		maxYear = DateTime.Now.Year + 3;
	}

	int GetMaxDays( DateTime value )
	{
		// Example: February 2024 gives 29 and February 2025 gives 28.
		return calendar.GetDaysInMonth( value.Year, value.Month );
	}

	public override void OnGUI( DesignConsoleDisplayer displayer )
	{
		DateTime dt = Getter();
		minYear = Mathf.Min( minYear, dt.Year );
		maxYear = Mathf.Max( maxYear, dt.Year );

		
		DesignConsoleTextControl.DisplayOnce("Current value : " + dt);

		int newYear = (int)DesignConsoleSliderControl.DisplayOnce("Year", minYear, maxYear, dt.Year, DesignConsoleSliderControl.IntDisplayer );
		if(newYear != dt.Year)
		{
			// AddYears clamps the day: 29 Feb 2024 moved to 2025 becomes 28 Feb.
			Setter( dt = dt.AddYears( newYear - dt.Year ) );
		}

		int newMonth = (int)DesignConsoleSliderControl.DisplayOnce("Month", 1, 12, dt.Month, f => MonthNames[(int)f-1] );
		if(newMonth != dt.Month)
		{
			// AddMonths also clamps the day: 31 Jan moved to February lands on the 28th or 29th.
			// The day range is computed only after this step for that reason.
			Setter( dt = dt.AddMonths(newMonth - dt.Month) );
		}

		int daysInMonth = GetMaxDays(dt);
		int newDay = (int)DesignConsoleSliderControl.DisplayOnce("Day", 1, daysInMonth, dt.Day, DesignConsoleSliderControl.IntDisplayer );
		if(newDay != dt.Day)
		{
			Setter( dt = dt.AddDays(newDay - dt.Day) );
		}

		int newHour = (int)DesignConsoleSliderControl.DisplayOnce("Hour", 0, 23, dt.Hour, DesignConsoleSliderControl.IntDisplayer );
		if(newHour != dt.Hour)
		{
			Setter( dt = dt.AddHours(newHour - dt.Hour) );
		}

		int newMinute = (int)DesignConsoleSliderControl.DisplayOnce("Minute", 0, 59, dt.Minute, DesignConsoleSliderControl.IntDisplayer );
		if(newMinute != dt.Minute)
		{
			Setter( dt = dt.AddMinutes(newMinute - dt.Minute) );
		}

		int newSecond = (int)DesignConsoleSliderControl.DisplayOnce("Second", 0, 59, dt.Second, DesignConsoleSliderControl.IntDisplayer );
		if(newSecond != dt.Second)
		{
			Setter( dt = dt.AddSeconds(newSecond - dt.Second) );
		}

		if(DesignConsoleButtonControl.DisplayOnce("Set to now"))
		{
			Setter( dt = GameTime.Now );
		}

		if(DesignConsoleButtonControl.DisplayOnce("Set to 30 seconds from now"))
		{
			Setter( dt = GameTime.Now.AddSeconds( 30 ) );
		}

		if(DesignConsoleButtonControl.DisplayOnce("Set to 5 minutes from now"))
		{
			Setter( dt = GameTime.Now.AddMinutes( 5 ) );
		}

		if(DesignConsoleButtonControl.DisplayOnce("Set to 1 day from now"))
		{
			Setter( dt = GameTime.Now.AddDays( 1 ) );
		}
		// Stored so that the plain-value constructor's Getter returns the edited date on the next
		// frame.
		lastSetValue = dt;
	}
}
