/*
 * A static logger registers one BepInEx log source in its static constructor and forwards Info,
 * Verbose, Debug and Error to it; Verbose and Debug both write at debug level. debugChat posts to
 * the local player's chat only while canChat is true, and it starts false.
 */
using BepInEx.Logging;
using SNetwork;

namespace APEX_Prisoners;

internal static class Logs
{
	private static readonly ManualLogSource _logger;

	static Logs()
	{
		canChat = false;
		_logger = new ManualLogSource("Mibevo.APEX_Prisoners");
		Logger.Sources.Add(_logger);
	}

	private static string Format(object msg)
	{
		return msg.ToString();
	}

	public static bool canChat;
	public static void debugChat(string data)
	{
		if (canChat)
		{
			PlayerChatManager.PostChatMessageLocaly(SNet.LocalPlayer, data, null);
		}
	}

	public static void Info(object data)
	{
		_logger.LogMessage(Format(data));
	}

	public static void Verbose(object data)
	{
		_logger.LogDebug(Format(data));
	}

	public static void Debug(object data)
	{
		_logger.LogDebug(Format(data));
	}

	public static void Error(object data)
	{
		_logger.LogError(Format(data));
	}
}
