using System;
using System.Collections;


namespace Ralranor.Infrastructure
{

/// <summary>
/// Klasse mit statischen Methoden die Parameter, Werte, Zustände,
/// etc. überprüfen und ggf. Ausnahmen erzeugen.
/// </summary>
public class Ensure
{
	/// <summary>
	/// Überprüft ob der übergebene Wert null ist und löst in diesem
	/// Fall eine <see cref="ArgumentNullException"/> aus.
	/// </summary>
	/// 
	/// <param name="value">Der der zu überprüfende Wert</param>
	/// <param name="name">
	/// Der Name des Parameters, verwendet um aussagekräftige
	/// Fehlermeldungen für die <see cref="ArgumentNullException"/>
	/// zu geben.
	/// </param>
	/// 
	/// <exception cref="ArgumentNullException">
	/// Wird geworfen, wenn <b>value</b> <b>null</b> ist.
	/// </exception>
	public static void ArgumentNotNull (object value, string name)
	{
		if (value == null)
		{
			// The name ends up in the exception's ParamName.
			throw new ArgumentNullException (name);
		}
	}

	/// <summary>
	/// Überprüft ob der übergebene Wert null oder ein leerer String ist.
	/// In diesen Fällen wird eine <see cref="ArgumentException"/>
	/// geworfen.
	/// </summary>
	/// 
	/// <param name="value">Der der zu überprüfende Wert.</param>
	/// <param name="name">
	/// Der Name des Parameters, verwendet um aussagekräftige
	/// Fehlermeldungen für die <see cref="ArgumentException"/>
	/// zu geben.
	/// </param>
	/// 
	/// <exception cref="ArgumentException">
	/// Wird geworfen wenn <b>value</b> null oder leer ist.
	/// </exception>
	public static void ArgumentNotNullOrEmptyString (string value, string name)
	{
		// Only null and the empty string are rejected; a string of blanks passes. The name becomes
		// the exception message, not its ParamName.
		if (value == null || value == "")
		{
			throw new ArgumentException (name);
		}
	}
	
	/// <summary>
	/// Überprüft ob die übergebene Collection null oder leer ist. In diesen
	/// Fällen wird eine <see cref="ArgumentException"/> geworfen.
	/// </summary>
	/// 
	/// <param name="value">Die zu überprüfende Collection.</param>
	/// <param name="name">Der Name des Parameters.</param>
	public static void ArgumentNotNullOrEmptyCollection (ICollection value, string name)
	{
		// An empty collection fails just like null. As above, the name becomes the message, not
		// the ParamName.
		if (value == null || value.Count == 0)
		{
			throw new ArgumentException (name);
		}
	}


	/// <summary>
	/// Überprüft ob der übergebene Wert innerhalb des spezifizierten Bereichs
	/// liegt. Falls nicht, wird eine <see cref="ArgumentOutOfRangeException"/>
	/// geworfen.
	/// </summary>
	/// 
	/// <param name="value">Der zu überprüfende Wert.</param>
	/// <param name="from">Der kleinste zulässige Wert.</param>
	/// <param name="to">Der größte zulässige Wert.</param>
	/// <param name="name">
	/// Der Name des Parameters, verwendet um aussagekräftige
	/// Fehlermeldungen für die <see cref="ArgumentOutOfRangeException"/>
	/// zu geben.
	/// </param>
	/// 
	/// <exception cref="ArgumentOutOfRangeException">
	/// Wird geworfen wenn der Wert außerhalb des angegebenen Bereichs ist.
	/// </exception>
	public static void ArgumentWithinRange <T> (T value, T from, T to, string name) where T : struct, IComparable
	{
		// Both bounds are inclusive. With from 1 and to 10, the values 1 and 10 pass while 0 and
		// 11 throw. If from is greater than to, no value can pass and every call throws.
		if (value.CompareTo (from) < 0 || value.CompareTo (to) > 0)
		{
			throw new ArgumentOutOfRangeException (name);
		}
	}
	
	/// <summary>
	/// Überprüft ob die Liste <c>null</c> oder <c>null</c>-Elemente enthält.
	/// In diesen Fällen wird eine <see cref="ArgumentException"/> geworfen.
	/// </summary>
	/// 
	/// <param name="value">Die zu überprüfende Liste.</param>
	/// <param name="name">
	/// Der Name des Parameters, verwendet um aussagekräftige
	/// Fehlermeldungen für die <see cref="ArgumentNullException"/>
	/// zu geben.
	/// </param>
	/// <exception cref="ArgumentException">
	/// Geworfen, wenn die Liste <c>null</c> oder <c>null</c>-Elemente enthält.
	/// </exception>
	public static void ListContainsNotNull (IList value, string name)
	{
		// A null list throws ArgumentNullException here. Only a null element leads to the
		// ArgumentException below, and an empty list passes.
		ArgumentNotNull (value, name);
		if (value.Contains (null))
		{
			throw new ArgumentException (String.Format ("Listenparameter <{0}> darf nicht null enthalten",
			                                            name));
		}	
	}



	/// <summary>
	/// Überprüft ob das übergebene disposed Flag true ist. Falls ja wird eine
	/// <see cref="ObjectDisposedException"/> geworfen.
	/// </summary>
	/// 
	/// <param name="disposed">
	/// Das zu überprüfende Flag.
	/// </param>
	/// <param name="name">
	/// Der Name des Parameters, verwendet um aussagekräftige
	/// Fehlermeldungen für die <see cref="ObjectDisposedException"/>
	/// zu geben.
	/// </param>
	/// 
	/// <exception cref="ObjectDisposedException">
	/// Wird geworfen wenn das Flag true ist.
	/// </exception>
	public static void NotDisposed (bool disposed, string name)
	{
		if (disposed)
		{
			// The name becomes the ObjectName of the exception.
			throw new ObjectDisposedException (name);
		}
	}

	/// <summary>
	/// Überprüft ob das übergebene Initialized Flag false ist. Falls nicht wird eine
	/// <see cref="InvalidOperationException"/> geworfen.
	/// </summary>
	/// 
	/// <param name="initialized">
	/// Das zu überprüfende Flag.
	/// </param>
	/// 
	/// <exception cref="InvalidOperationException">
	/// Wird geworfen wenn das Flag true ist.
	/// </exception>
	public static void NotInitialized (bool initialized)
	{
		// With a null message, the exception carries the default text of
		// InvalidOperationException. The same holds for all the one-argument state checks below.
		NotInitialized (initialized, null);
	}

	/// <summary>
	/// Überprüft ob das übergebene Initialized Flag false ist. Falls nicht wird eine
	/// <see cref="InvalidOperationException"/> mit der spezifizierten Nachricht 
	/// geworfen.
	/// </summary>
	///
	/// <param name="initialized">
	/// Das zu überprüfende Flag.
	/// </param>
	/// <param name="message">
	/// Die zu verwendende Fehlermeldung.
	/// </param>
	/// 
	/// <exception cref="InvalidOperationException">
	/// Wird geworfen wenn das Flag true ist.
	/// </exception>
	public static void NotInitialized (bool initialized, string message)
	{
		// This throws when the flag is true. Initialized is its counterpart and throws when the
		// flag is false, so the caller picks the one matching the state it requires.
		// Started/NotStarted and Opened/NotOpened follow the same pattern.
		if (initialized)
		{
			throw new InvalidOperationException (message);
		}
	}

	/// <summary>
	/// Überprüft ob das übergebene Initialized Flag true ist. Falls nicht wird eine
	/// <see cref="InvalidOperationException"/> geworfen.
	/// </summary>
	/// 
	/// <param name="initialized">
	/// Das zu überprüfende Flag.
	/// </param>
	/// 
	/// <exception cref="InvalidOperationException">
	/// Wird geworfen wenn das Flag false ist.
	/// </exception>
	public static void Initialized (bool initialized)
	{
		Initialized (initialized, null);
	}

	/// <summary>
	/// Überprüft ob das übergebene Initialized Flag true ist. Falls nicht wird eine
	/// <see cref="InvalidOperationException"/> mit der spezifizierten Nachricht
	/// geworfen.
	/// </summary>
	///
	/// <param name="initialized">
	/// Das zu überprüfende Flag.
	/// </param>
	/// <param name="message">
	/// Die zu verwendende Fehlermeldung.
	/// </param>
	/// 
	/// <exception cref="InvalidOperationException">
	/// Wird geworfen wenn das Flag false ist.
	/// </exception>
	public static void Initialized (bool initialized, string message)
	{
		if (!initialized)
		{
			throw new InvalidOperationException (message);
		}
	}

	/// <summary>
	/// Überprüft ob das übergebene Started Flag false ist. Falls nicht wird eine
	/// <see cref="InvalidOperationException"/> geworfen.
	/// </summary>
	/// 
	/// <param name="started">
	/// Das zu überprüfende Flag.
	/// </param>
	/// 
	/// <exception cref="InvalidOperationException">
	/// Wird geworfen wenn das Flag true ist.
	/// </exception>
	public static void NotStarted (bool started)
	{
		NotStarted (started, null);
	}

	/// <summary>
	/// Überprüft ob das übergebene Started Flag false ist. Falls nicht wird eine
	/// <see cref="InvalidOperationException"/> mit der spezifizierten Nachricht
	/// geworfen.
	/// </summary>
	///
	/// <param name="started">
	/// Das zu überprüfende Flag.
	/// </param>
	/// <param name="message">
	/// Die zu verwendende Fehlermeldung.
	/// </param>
	/// 
	/// <exception cref="InvalidOperationException">
	/// Wird geworfen wenn das Flag true ist.
	/// </exception>
	public static void NotStarted (bool started, string message)
	{
		if (started)
		{
			throw new InvalidOperationException (message);
		}
	}
	
	/// <summary>
	/// Überprüft ob das übergebene Started Flag true ist. Falls nicht wird eine
	/// <see cref="InvalidOperationException"/> geworfen.
	/// </summary>
	/// 
	/// <param name="started">
	/// Das zu überprüfende Flag.
	/// </param>
	/// 
	/// <exception cref="InvalidOperationException">
	/// Wird geworfen wenn das Flag false ist.
	/// </exception>
	public static void Started (bool started)
	{
		Started (started, null);
	}
	
	/// <summary>
	/// Überprüft ob das übergebene Started Flag true ist. Falls nicht wird eine
	/// <see cref="InvalidOperationException"/> mit der spezifizierten Nachricht
	/// geworfen.
	/// </summary>
	///
	/// <param name="started">
	/// Das zu überprüfende Flag.
	/// </param>
	/// <param name="message">
	/// Die zu verwendende Fehlermeldung.
	/// </param>
	/// 
	/// <exception cref="InvalidOperationException">
	/// Wird geworfen wenn das Flag false ist.
	/// </exception>
	public static void Started (bool started, string message)
	{
		if (!started)
		{
			throw new InvalidOperationException (message);
		}
	}
	
	/// <summary>
	/// Überprüft ob das übergebene Opened Flag false ist. Falls nicht wird eine
	/// <see cref="InvalidOperationException"/> geworfen.
	/// </summary>
	/// 
	/// <param name="opened">
	/// Das zu überprüfende Flag.
	/// </param>
	/// 
	/// <exception cref="InvalidOperationException">
	/// Wird geworfen wenn das Flag true ist.
	/// </exception>
	public static void NotOpened (bool opened)
	{
		NotOpened (opened, null);
	}
	
	/// <summary>
	/// Überprüft ob das übergebene Opened Flag false ist. Falls nicht wird eine
	/// <see cref="InvalidOperationException"/> mit der spezifizierten Nachricht
	/// geworfen.
	/// </summary>
	///
	/// <param name="opened">
	/// Das zu überprüfende Flag.
	/// </param>
	/// <param name="message">
	/// Die zu verwendende Fehlermeldung.
	/// </param>
	/// 
	/// <exception cref="InvalidOperationException">
	/// Wird geworfen wenn das Flag true ist.
	/// </exception>
	public static void NotOpened (bool opened, string message)
	{
		if (opened)
		{
			throw new InvalidOperationException (message);
		}
	}
	
	/// <summary>
	/// Überprüft ob das übergebene Opened Flag true ist. Falls nicht wird eine
	/// <see cref="InvalidOperationException"/> geworfen.
	/// </summary>
	/// 
	/// <param name="opened">
	/// Das zu überprüfende Flag.
	/// </param>
	/// 
	/// <exception cref="InvalidOperationException">
	/// Wird geworfen wenn das Flag false ist.
	/// </exception>
	public static void Opened (bool opened)
	{
		Opened (opened, null);
	}
	
	/// <summary>
	/// Überprüft ob das übergebene Opened Flag true ist. Falls nicht wird eine
	/// <see cref="InvalidOperationException"/> mit der spezifizierten Nachricht
	/// geworfen.
	/// </summary>
	///
	/// <param name="opened">
	/// Das zu überprüfende Flag.
	/// </param>
	/// <param name="message">
	/// Die zu verwendende Fehlermeldung.
	/// </param>
	/// 
	/// <exception cref="InvalidOperationException">
	/// Wird geworfen wenn das Flag false ist.
	/// </exception>
	public static void Opened (bool opened, string message)
	{
		if (!opened)
		{
			throw new InvalidOperationException (message);
		}
	}
	
	/// <summary>
	/// Überprüft ob der übergebene enumMember Wert ein Mitglied der spezifizierten enumType
	/// Enum-Form ist. Falls nicht wird eine <see cref="ArgumentException"/> geworfen.
	/// </summary>
	/// 
	/// <param name="enumType">
	/// Der zu überprüfende Enum-Typ.
	/// </param>
	/// <param name="enumMember">
	/// Der zu überprüfende enum-Member Wert.
	/// </param>
	/// 
	/// <exception cref="ArgumentException">
	/// 	<para>
	/// Wird geworfen wenn <b>enumType</b> kein Enum-Typ ist.
	/// </para>
	///  	<para>- oder -</para>
	///  	<para>
	/// Wird geworfen wenn <b>enumMember</b> kein Member des spezifizierten <b>enumType</b>
	/// Enums ist.
	/// </para>
	/// </exception>
	public static void EnumMember (Type enumType, object enumMember) 
	{
		EnumMember (enumType, enumMember, null);
	}
	
	/// <summary>
	/// Überprüft ob der übergebene enumMember Wert ein Mitglied der spezifizierten enumType
	/// Enum-Form ist. Falls nicht wird eine <see cref="ArgumentException"/> mit der spezifizierten
	/// Nachricht geworfen.
	/// </summary>
	/// 
	/// <param name="enumType">
	/// Der zu überprüfende Enum-Typ.
	/// </param>
	/// <param name="enumMember">
	/// Der zu überprüfende enum-Member Wert.
	/// </param>
	/// <param name="message">
	/// Die zu verwendende Fehlermeldung.
	/// </param>
	/// 
	/// <exception cref="ArgumentException">
	/// 	<para>
	/// Wird geworfen wenn <b>enumType</b> kein Enum-Typ ist.
	/// </para>
	///  	<para>- oder -</para>
	///  	<para>
	/// Wird geworfen wenn <b>enumMember</b> kein Member des spezifizierten <b>enumType</b>
	/// Enums ist.
	/// </para>
	/// </exception>
	public static void EnumMember (Type enumType, object enumMember, string message)
	{
		// Null arguments throw ArgumentNullException rather than a plain ArgumentException. Since
		// it derives from ArgumentException, callers catching ArgumentException still see them.
		if (enumType == null)
		{
			throw new ArgumentNullException ("enumType", message);
		}

		if (enumMember == null)
		{
			throw new ArgumentNullException ("enumMember", message);
		}

		bool isDefined;

		try
		{
			// Enum.IsDefined throws ArgumentException when enumType is not an enum or the value's
			// type does not fit it. It throws InvalidOperationException when the value is neither
			// an integral type nor a string, for example a double.
			isDefined = Enum.IsDefined (enumType, enumMember);
		}
		catch (ArgumentException)
		{
			// The original exception is dropped; only the message passed in reaches the caller.
			throw new ArgumentException (message);
		}
		catch (InvalidOperationException)
		{
			throw new ArgumentException (message);
		}
		
		// A string is matched against member names, case-sensitively. A combined flags value such
		// as A | B counts as defined only if some member has exactly that value.
		if (!isDefined) 
		{
			throw new ArgumentException (message);
		}
	}
}

}
