/*
 * Keeps a static registry of LangPack_Comp components next to the loaded language data and font.
 * The add and remove methods edit the shared _compList, and the fan-out methods call Refresh,
 * Tick, LateTick or UpdateLang on each registered component in list order. Text lookups read
 * _langData and fall back to the key itself.
 */
using UnityEngine;

namespace CommonCode {
	public partial class LangPack : ScriptableObject {

		//--------------------------------------------------------
		static void RefreshComponents() {
			// Only components registered at the time of the call are reached.
			foreach(LangPack_Comp comp in _compList)
				comp.Refresh();
		}
		static void TickComponents() {
			foreach(LangPack_Comp comp in _compList)
				comp.Tick();
		}
		static void LateTickComponents() {
			foreach(LangPack_Comp comp in _compList)
				comp.LateTick();
		}
		/// <summary>
		/// Tells every registered component to pick up the current language.
		/// </summary>
		static void NotifyComponentsLang() {
			foreach(LangPack_Comp comp in _compList)
				comp.UpdateLang();
		}

		//--------------------------------------------------------
		public static void RegisterComponent3(LangPack_Comp comp) { _compList.Add(comp); }
		public static void AttachComponent(LangPack_Comp comp) { _compList.Add(comp); }
		public static void EnlistComponent2(LangPack_Comp comp) { _compList.Add(comp); }
		/// <summary>
		/// These removal methods all share one body, so any of them undoes a registration made
		/// through any add method.
		/// </summary>
		public static void UnregisterComponent(LangPack_Comp comp) { _compList.Remove(comp); }
		public static void ReleaseComponent(LangPack_Comp comp) { _compList.Remove(comp); }
		public static void RemoveComponent(LangPack_Comp comp) { _compList.Remove(comp); }
		public static void DetachComponent(LangPack_Comp comp) { _compList.Remove(comp); }
		public static void DropComponent(LangPack_Comp comp) { _compList.Remove(comp); }
		public static void UnregisterComponent2(LangPack_Comp comp) { _compList.Remove(comp); }
		public static void RemoveComponent2(LangPack_Comp comp) { _compList.Remove(comp); }
		public static void RemoveComponent3(LangPack_Comp comp) { _compList.Remove(comp); }

		//--------------------------------------------------------
		public static Font GetLangFont() {
			// Gives the stored font as it is, without loading anything.
			return _langFont;
		}

		//--------------------------------------------------------
		public static string Translate(string langKey) {
			// With no language data loaded, the key is returned unchanged, so text still shows its
			// key.
			if(_langData == null)	return langKey;
			// The "as" cast gives null for both a missing entry and a non-string value, and both
			// fall back to the key.
			string s = _langData[langKey] as string;
			return s == null ? langKey : s;
		}
		/// <summary>
		/// The lookups below repeat Translate line for line.
		/// </summary>
		public static string Localize3(string langKey) {
			if(_langData == null)	return langKey;
			string s = _langData[langKey] as string;
			return s == null ? langKey : s;
		}
		public static string LookupText(string langKey) {
			if(_langData == null)	return langKey;
			string s = _langData[langKey] as string;
			return s == null ? langKey : s;
		}
		public static string FindText(string langKey) {
			if(_langData == null)	return langKey;
			string s = _langData[langKey] as string;
			return s == null ? langKey : s;
		}
		public static string Localize2(string langKey) {
			if(_langData == null)	return langKey;
			string s = _langData[langKey] as string;
			return s == null ? langKey : s;
		}
		public static string ResolveText2(string langKey) {
			if(_langData == null)	return langKey;
			string s = _langData[langKey] as string;
			return s == null ? langKey : s;
		}
		public static string LocalizeValue(string langKey) {
			if(_langData == null)	return langKey;
			string s = _langData[langKey] as string;
			return s == null ? langKey : s;
		}
	}
}
