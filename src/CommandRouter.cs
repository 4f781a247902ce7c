/*
 * Maps short names to factories that build IBehaviour instances, and Dispatch calls the factory
 * for a name with the given arguments. Factories come from Register or, on the first Dispatch,
 * from a reflection scan that registers each type implementing IBehaviour that declares a static
 * non-public method named create.
 */
using System;
using System.Collections.Generic;
using CommonCode;

public static class CommandRouter {
	public delegate IBehaviour Creator (object[] tipText);
	
	
	static Dictionary<string, Creator> creators;
	static bool scanned;

	public static void Register(string name, Creator creator) {
		if (creators == null) {
			creators = new Dictionary<string, Creator>();
		}

		
		// Keeps only the text after the last dot, so "Game.States.Menu" registers as "Menu"; a
		// name with no dot is kept whole.
		int i = name.LastIndexOf('.');
		if (i != -1) {
			++i;
			name = name.Substring(i,
				name.Length - i);
		}
		
		if (creators.ContainsKey(name) ) {
			throw new UnityEngine.UnityException(string.Format("repeat add {0} whit {1}",creator,name));
		}
		creators[name] = creator;
	}
	
	
	public static IBehaviour Dispatch(string name,
		params object[] tipText) {
		
		if ( !scanned){
			ScanTypes();
		}
		
		if (creators == null) return null;
		Creator creator;
		if (!creators.TryGetValue(name, out creator)) {
			return null;
		}
		return creator(tipText);
	}
	
	
	private static void ScanTypes() {
		var behaviourType = typeof(IBehaviour);
	
		foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies()) {
			foreach (var type in assembly.GetTypes()) {
				if (behaviourType.IsAssignableFrom(type) && behaviourType != type) {
					var createMethod = type.GetMethod("create",
						System.Reflection.BindingFlags.Static |
						System.Reflection.BindingFlags.NonPublic
					);
					if (createMethod == null)continue;
					// CreateDelegate throws if the signature of create does not match Creator.
					var func = (Creator)Delegate.CreateDelegate(
						typeof(Creator), null, createMethod);
					
					
					Register(type.ToString(), func);
				}
				
			}
		}
		scanned = true;
	}
	
}
