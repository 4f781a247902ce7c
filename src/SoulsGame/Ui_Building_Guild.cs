/*
 * Provides the guild building screen as a Ui_Generic subclass, and its only working path is
 * closing. Each RunFadeTransition method and ui_btnExit call Ui_Loading.colorInOut with black, one
 * of the private CloseView methods as a delegate, null, a bool and two float values. Each
 * CloseView method passes this component's own GameObject to ObjectUtil.SafeDestroy, so the view
 * is closed only when Ui_Loading invokes that delegate. The lifecycle overrides, ApplyViewData
 * methods and OnSceneHook methods have empty bodies. The handlers that take a GameObject only read
 * its name.
 */
namespace SoulsGame
{
    public class Ui_Building_Guild : Ui_Generic
    {
        private UnityEngine.UI.Text Text;
        private UnityEngine.UI.Text Text2;

        /// <summary>
        /// CloseView14 is passed as a method group, so nothing is destroyed by this line itself;
        /// the destroy step runs only when Ui_Loading invokes the delegate it was given.
        /// </summary>
        public void RunFadeTransition01()
        {
            Ui_Loading.colorInOut(UnityEngine.Color.black, CloseView14, null, true, 1288f, 159f);
        }

        /// <summary>
        /// Empty and not an override, so calling it changes no state and triggers nothing.
        /// </summary>
        protected void OnSceneHook01()
        {
        }

        /// <summary>
        /// Used as the callback by both RunFadeTransition11 and RunFadeTransition15, and both of
        /// those pass false as the fourth argument.
        /// </summary>
        private void CloseView01()
        {
            ObjectUtil.SafeDestroy(gameObject);
        }

        public void RunFadeTransition02()
        {
            Ui_Loading.colorInOut(UnityEngine.Color.black, CloseView17, null, true, 1185f, 1381f);
        }

        protected void OnSceneHook02()
        {
        }

        protected void OnSceneHook03()
        {
        }

        /// <summary>
        /// The name is read into a discard, so the property access is the whole effect; a null
        /// target throws NullReferenceException here.
        /// </summary>
        public void LogObjectName01(UnityEngine.GameObject target)
        {
            _ = target.name;
        }

        private void CloseView02()
        {
            ObjectUtil.SafeDestroy(gameObject);
        }

        protected void OnSceneHook04()
        {
        }

        public void LogObjectName02(UnityEngine.GameObject target)
        {
            _ = target.name;
        }

        /// <summary>
        /// The argument is ignored, so any value, including null, is accepted and nothing about the
        /// view changes.
        /// </summary>
        public void ApplyViewData01(object data)
        {
        }

        public void RunFadeTransition03()
        {
            Ui_Loading.colorInOut(UnityEngine.Color.black, CloseView07, null, true, 1620f, 596f);
        }

        protected void OnSceneHook05()
        {
        }

        public void ApplyViewData02(object data)
        {
        }

        private void CloseView03()
        {
            ObjectUtil.SafeDestroy(gameObject);
        }

        public void LogObjectName03(UnityEngine.GameObject target)
        {
            _ = target.name;
        }

        public void LogObjectName04(UnityEngine.GameObject target)
        {
            _ = target.name;
        }

        protected void OnSceneHook06()
        {
        }

        public void ApplyViewData03(object data)
        {
        }

        protected void OnSceneHook07()
        {
        }

        /// <summary>
        /// Overrides the Ui_Generic hook with an empty body and no base call, so any base
        /// implementation of this hook does not run for this screen.
        /// </summary>
        protected override void OnSceneHook08()
        {
        }

        public void LogObjectName05(UnityEngine.GameObject target)
        {
            _ = target.name;
        }

        protected void OnSceneHook09()
        {
        }

        /// <summary>
        /// Empty override with no base call, like OnSceneHook08, so it suppresses any inherited
        /// behaviour of this hook.
        /// </summary>
        protected override void OnSceneHook10()
        {
        }

        public void RunFadeTransition04()
        {
            Ui_Loading.colorInOut(UnityEngine.Color.black, CloseView26, null, true, 1054f, 486f);
        }

        protected void OnSceneHook11()
        {
        }

        /// <summary>
        /// Overrides the base ApplyViewData04 and discards data, so data routed through the base
        /// type has no effect on this screen.
        /// </summary>
        public override void ApplyViewData04(object data)
        {
        }

        public void ApplyViewData05(object data)
        {
        }

        /// <summary>
        /// Handler for the exit button. It passes 0.3f and 0.9f, which are much smaller than the
        /// hundreds-to-thousands values that the RunFadeTransition methods pass. CloseView06 is
        /// also the callback of RunFadeTransition24, which passes true with 134f and 903f.
        /// </summary>
        public void ui_btnExit()
        {
            Ui_Loading.colorInOut(UnityEngine.Color.black, CloseView06, null, true, 0.3f, 0.9f);
        }

        public void RunFadeTransition05()
        {
            Ui_Loading.colorInOut(UnityEngine.Color.black, CloseView21, null, true, 266f, 909f);
        }

        public void ApplyViewData06(object data)
        {
        }

        /// <summary>
        /// Passes false as the fourth argument, unlike most transitions. CloseView04 is shared with
        /// RunFadeTransition12, which also passes false, with 1281f and 362f.
        /// </summary>
        public void RunFadeTransition06()
        {
            Ui_Loading.colorInOut(UnityEngine.Color.black, CloseView04, null, false, 1485f, 866f);
        }

        /// <summary>
        /// Reached from RunFadeTransition06 and RunFadeTransition12; the result is the same
        /// whichever of them started the call.
        /// </summary>
        private void CloseView04()
        {
            ObjectUtil.SafeDestroy(gameObject);
        }

        private void CloseView05()
        {
            ObjectUtil.SafeDestroy(gameObject);
        }

        /// <summary>
        /// CloseView15 is the most shared callback. RunFadeTransition07, 09 and 14 pass true, and
        /// 13 and 19 pass false, so only the flag and the two floats tell these calls apart.
        /// </summary>
        public void RunFadeTransition07()
        {
            Ui_Loading.colorInOut(UnityEngine.Color.black, CloseView15, null, true, 771f, 1229f);
        }

        private void CloseView06()
        {
            ObjectUtil.SafeDestroy(gameObject);
        }

        protected void OnSceneHook12()
        {
        }

        protected void OnSceneHook13()
        {
        }

        public void LogObjectName06(UnityEngine.GameObject target)
        {
            _ = target.name;
        }

        /// <summary>
        /// Overrides init with no base.init call, so the data handed in at setup is dropped and no
        /// base initialisation runs from here.
        /// </summary>
        public override void init(object data)
        {
        }

        /// <summary>
        /// Empty override with no base call, so whatever Ui_Generic does in this awake hook is
        /// skipped for this screen.
        /// </summary>
        protected override void OnAwakeBase2()
        {
        }

        private void CloseView07()
        {
            ObjectUtil.SafeDestroy(gameObject);
        }

        public void ApplyViewData07(object data)
        {
        }

        public void LogObjectName07(UnityEngine.GameObject target)
        {
            _ = target.name;
        }

        /// <summary>
        /// CloseView20 is also the callback of RunFadeTransition18 and RunFadeTransition23, both of
        /// which pass false, while this call passes true.
        /// </summary>
        public void RunFadeTransition08()
        {
            Ui_Loading.colorInOut(UnityEngine.Color.black, CloseView20, null, true, 909f, 623f);
        }

        private void CloseView08()
        {
            ObjectUtil.SafeDestroy(gameObject);
        }

        protected void OnSceneHook14()
        {
        }

        public void LogObjectName08(UnityEngine.GameObject target)
        {
            _ = target.name;
        }

        public void LogObjectName09(UnityEngine.GameObject target)
        {
            _ = target.name;
        }

        public void RunFadeTransition09()
        {
            Ui_Loading.colorInOut(UnityEngine.Color.black, CloseView15, null, true, 1065f, 823f);
        }

        private void CloseView09()
        {
            ObjectUtil.SafeDestroy(gameObject);
        }

        private void CloseView10()
        {
            ObjectUtil.SafeDestroy(gameObject);
        }

        /// <summary>
        /// CloseView09 is shared with RunFadeTransition21; this call passes true with 1389f and
        /// 1761f, and that one passes false with 1202f and 1588f.
        /// </summary>
        public void RunFadeTransition10()
        {
            Ui_Loading.colorInOut(UnityEngine.Color.black, CloseView09, null, true, 1389f, 1761f);
        }

        public void RunFadeTransition11()
        {
            Ui_Loading.colorInOut(UnityEngine.Color.black, CloseView01, null, false, 1024f, 366f);
        }

        private void CloseView11()
        {
            ObjectUtil.SafeDestroy(gameObject);
        }

        public void RunFadeTransition12()
        {
            Ui_Loading.colorInOut(UnityEngine.Color.black, CloseView04, null, false, 1281f, 362f);
        }

        public void LogObjectName10(UnityEngine.GameObject target)
        {
            _ = target.name;
        }

        public void RunFadeTransition13()
        {
            Ui_Loading.colorInOut(UnityEngine.Color.black, CloseView15, null, false, 1694f, 924f);
        }

        public void RunFadeTransition14()
        {
            Ui_Loading.colorInOut(UnityEngine.Color.black, CloseView15, null, true, 1316f, 1860f);
        }

        public void LogObjectName11(UnityEngine.GameObject target)
        {
            _ = target.name;
        }

        public void LogObjectName12(UnityEngine.GameObject target)
        {
            _ = target.name;
        }

        public void ApplyViewData08(object data)
        {
        }

        public void ApplyViewData09(object data)
        {
        }

        public void ApplyViewData10(object data)
        {
        }

        protected void OnSceneHook16()
        {
        }

        public void ApplyViewData11(object data)
        {
        }

        protected void OnSceneHook15()
        {
        }

        private void CloseView12()
        {
            ObjectUtil.SafeDestroy(gameObject);
        }

        protected void OnSceneHook17()
        {
        }

        private void CloseView13()
        {
            ObjectUtil.SafeDestroy(gameObject);
        }

        /// <summary>
        /// Despite its handler name, it only reads target.name and discards it, so a click changes
        /// no mission state. A null target throws NullReferenceException.
        /// </summary>
        public void ui_onMissionClick(UnityEngine.GameObject target)
        {
            _ = target.name;
        }

        public void LogObjectName13(UnityEngine.GameObject target)
        {
            _ = target.name;
        }

        public void RunFadeTransition15()
        {
            Ui_Loading.colorInOut(UnityEngine.Color.black, CloseView01, null, false, 946f, 1778f);
        }

        public void ApplyViewData12(object data)
        {
        }

        public void RunFadeTransition16()
        {
            Ui_Loading.colorInOut(UnityEngine.Color.black, CloseView22, null, false, 1290f, 1342f);
        }

        public void LogObjectName14(UnityEngine.GameObject target)
        {
            _ = target.name;
        }

        private void CloseView14()
        {
            ObjectUtil.SafeDestroy(gameObject);
        }

        public void LogObjectName15(UnityEngine.GameObject target)
        {
            _ = target.name;
        }

        /// <summary>
        /// Five transitions end here. Once it runs, the entry point that began the fade makes no
        /// difference, because every path makes the same SafeDestroy call on this GameObject.
        /// </summary>
        private void CloseView15()
        {
            ObjectUtil.SafeDestroy(gameObject);
        }

        public void RunFadeTransition17()
        {
            Ui_Loading.colorInOut(UnityEngine.Color.black, CloseView05, null, false, 941f, 263f);
        }

        protected void OnSceneHook18()
        {
        }

        public void RunFadeTransition18()
        {
            Ui_Loading.colorInOut(UnityEngine.Color.black, CloseView20, null, false, 1321f, 1638f);
        }

        protected void OnSceneHook19()
        {
        }

        private void CloseView16()
        {
            ObjectUtil.SafeDestroy(gameObject);
        }

        public void LogObjectName16(UnityEngine.GameObject target)
        {
            _ = target.name;
        }

        public void LogObjectName17(UnityEngine.GameObject target)
        {
            _ = target.name;
        }

        protected void OnSceneHook20()
        {
        }

        public void LogObjectName18(UnityEngine.GameObject target)
        {
            _ = target.name;
        }

        public void RunFadeTransition19()
        {
            Ui_Loading.colorInOut(UnityEngine.Color.black, CloseView15, null, false, 171f, 307f);
        }

        public void LogObjectName19(UnityEngine.GameObject target)
        {
            _ = target.name;
        }

        private void CloseView17()
        {
            ObjectUtil.SafeDestroy(gameObject);
        }

        /// <summary>
        /// CloseView21 is shared with RunFadeTransition05; both pass true, and they differ only in
        /// the two floats.
        /// </summary>
        public void RunFadeTransition20()
        {
            Ui_Loading.colorInOut(UnityEngine.Color.black, CloseView21, null, true, 1960f, 694f);
        }

        private void CloseView18()
        {
            ObjectUtil.SafeDestroy(gameObject);
        }

        protected void OnSceneHook21()
        {
        }

        public void LogObjectName20(UnityEngine.GameObject target)
        {
            _ = target.name;
        }

        protected void OnSceneHook22()
        {
        }

        public void RunFadeTransition21()
        {
            Ui_Loading.colorInOut(UnityEngine.Color.black, CloseView09, null, false, 1202f, 1588f);
        }

        /// <summary>
        /// Uses the same callback as RunFadeTransition04 but passes false, whereas
        /// RunFadeTransition04 passes true.
        /// </summary>
        public void RunFadeTransition22()
        {
            Ui_Loading.colorInOut(UnityEngine.Color.black, CloseView26, null, false, 1496f, 1805f);
        }

        private void CloseView19()
        {
            ObjectUtil.SafeDestroy(gameObject);
        }

        private void CloseView20()
        {
            ObjectUtil.SafeDestroy(gameObject);
        }

        public void ApplyViewData13(object data)
        {
        }

        public void LogObjectName21(UnityEngine.GameObject target)
        {
            _ = target.name;
        }

        public void RunFadeTransition23()
        {
            Ui_Loading.colorInOut(UnityEngine.Color.black, CloseView20, null, false, 655f, 1649f);
        }

        private void CloseView21()
        {
            ObjectUtil.SafeDestroy(gameObject);
        }

        protected void OnSceneHook23()
        {
        }

        /// <summary>
        /// Empty override with no base call, so setup logic from Ui_Generic does not run for this
        /// class.
        /// </summary>
        protected override void OnSetupBase()
        {
        }

        public void LogObjectName22(UnityEngine.GameObject target)
        {
            _ = target.name;
        }

        protected void OnSceneHook24()
        {
        }

        public void LogObjectName23(UnityEngine.GameObject target)
        {
            _ = target.name;
        }

        /// <summary>
        /// Overridden with an empty body and no base call, so no entry animation runs from this
        /// hook for the guild screen.
        /// </summary>
        protected override void PlayEnterAnimation()
        {
        }

        private void CloseView22()
        {
            ObjectUtil.SafeDestroy(gameObject);
        }

        public void LogObjectName24(UnityEngine.GameObject target)
        {
            _ = target.name;
        }

        private void CloseView23()
        {
            ObjectUtil.SafeDestroy(gameObject);
        }

        private void CloseView24()
        {
            ObjectUtil.SafeDestroy(gameObject);
        }

        /// <summary>
        /// Uses the same callback and true flag as ui_btnExit, but passes 134f and 903f in place of
        /// 0.3f and 0.9f.
        /// </summary>
        public void RunFadeTransition24()
        {
            Ui_Loading.colorInOut(UnityEngine.Color.black, CloseView06, null, true, 134f, 903f);
        }

        /// <summary>
        /// The only transition that hands over CloseView16, with true, 36f and 667f.
        /// </summary>
        public void RunFadeTransition25()
        {
            Ui_Loading.colorInOut(UnityEngine.Color.black, CloseView16, null, true, 36f, 667f);
        }

        private void CloseView25()
        {
            ObjectUtil.SafeDestroy(gameObject);
        }

        public void ApplyViewData14(object data)
        {
        }

        private void CloseView26()
        {
            ObjectUtil.SafeDestroy(gameObject);
        }

        /// <summary>
        /// The only caller of CloseView19; it passes true with 857f and 595f.
        /// </summary>
        public void RunFadeTransition26()
        {
            Ui_Loading.colorInOut(UnityEngine.Color.black, CloseView19, null, true, 857f, 595f);
        }

        /// <summary>
        /// Empty, not an override, and at the end of the class; calling it has no effect.
        /// </summary>
        protected void OnSceneHook25()
        {
        }
    }
}
