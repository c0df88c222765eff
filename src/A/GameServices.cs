using System;
namespace A {
/// <summary>
/// The log channels.
/// </summary>
public enum l
{
	db,
}

/// <summary>
/// Writes one channel's lines to the console, in the colour asked for where the console knows it.
/// </summary>
public class Logger
{
	private l myChannel;

	public Logger (l channel) {
		myChannel = channel;
	}

	public void A (string colour, string text) {
		ConsoleColor consoleColour;
		ConsoleColor old = Console.ForegroundColor;
		if (Enum.TryParse (colour, true, out consoleColour)) {
			Console.ForegroundColor = consoleColour;
		}
		Console.WriteLine ("[" + myChannel + "] " + text);
		Console.ForegroundColor = old;
	}
}

/// <summary>
/// Reports exceptions that the game catches and carries on from.
/// </summary>
public class ErrorManager
{
	public void registerException (Exception exception, string context) {
		Console.Error.WriteLine ("error " + context + ": " + exception.Message);
	}
}

public static class GameServices
{
	private static Logger[] myLoggers = { new Logger (l.db) };

	public static readonly ErrorManager errorManager = new ErrorManager ();

	public static readonly ni.events.EventRouter eventRouter = new ni.events.EventRouter ();

	static GameServices () {
		// Work requests fired on the router enter the work queue.
		eventRouter.addListener<ni.game.logic.workqueue.AddEntityToQueueEvent> (ni.game.logic.workqueue.UnitWorkQueue.addEntityToQueue);
	}

	/// <summary>
	/// The channel's logger, or null when the channel is off.
	/// </summary>
	public static Logger A (l channel) {
		return myLoggers[(int)channel];
	}
}}
