/*
 * Register fills Engine.Scenes, which maps each scene name to a lambda that builds that scene's
 * root objects. Each lambda creates named GameObjects and adds the component that scene's code
 * looks for. The per-scene partial parts run first, then the five scenes below are set with the
 * indexer.
 */
using UnityEngine;

namespace Host
{
    /// <summary>
    /// The scenes the code loads: their root objects, by the names the code looks them up with,
    /// and the game's classes on them. No layout and no art.
    /// </summary>
    public static partial class SceneTable
    {
        public static void Register()
        {
            RegisterGvg();
            RegisterPv();
            RegisterSolo();
            RegisterGvc();
            RegisterOmikuji();
            RegisterTutorial();
            RegisterSingleCampaign();
            RegisterSamples();
            // Only the lambda is stored here. Its objects are created each time it is invoked, not
            // when Register runs.
            Engine.Scenes["Title"] = () =>
            {
                new GameObject("TitleController").AddComponent<Gemini.TitleController>();
                new GameObject("BlackScreenCover").AddComponent<Gemini.FadeSprite>();
            };
            Engine.Scenes["Login"] = () =>
            {
                new GameObject("LoginController").AddComponent<Gemini.LoginController>();
                new GameObject("ResourceUIController").AddComponent<ResourceUIController>();
            };
            Engine.Scenes["Webview"] = () =>
            {
                new GameObject("WebviewController").AddComponent<Gemini.WebviewController>();
            };
            Engine.Scenes["HostSelect"] = () =>
            {
                new GameObject("HostSelectLoader").AddComponent<Gemini.HostSelectLoader>();
            };
            Engine.Scenes["IdManagerExample"] = () =>
            {
                new GameObject("IdManagerExampleScene").AddComponent<Aries.NativeInterfaces.IdExample.IdManagerExampleScene>();
                // The object name TextUUID stays as it is, because the example scene may look the
                // object up by that name.
                new GameObject("TextUUID").AddComponent<GUIText>();
            };
        }

        // Each scene's part of the table, in host/Scenes/.
        static partial void RegisterGvg();
        /// <summary>
        /// A partial method with no implementing declaration compiles to nothing, so its call in
        /// Register is dropped.
        /// </summary>
        static partial void RegisterPv();
        static partial void RegisterSolo();
        static partial void RegisterGvc();
        static partial void RegisterOmikuji();
        static partial void RegisterTutorial();
        static partial void RegisterSingleCampaign();
        static partial void RegisterSamples();
    }
}
