/*
 * Uses reflection to list every type in the executing assembly that derives, directly or
 * indirectly, from GameAction, leaving out GameAction itself.
 */
using System;
using System.Linq;
using System.Reflection;

public static class GameActionHelper
{
	public static Type[] GetGameActionTypes()
	{
		Type[] types = Assembly.GetExecutingAssembly().GetTypes();
		return (from type in types
									 where type.IsSubclassOf(typeof(GameAction))
									 select type).ToArray();
	}
}
