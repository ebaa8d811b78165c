/*
 * Gives the SoftMotion code one static access point to the platform services it uses: engine,
 * object and device managers, message service, settings, library loader, editors and factories.
 * Every member reads from a single DependencyBag. The bag is built on the first access to any
 * member and is shared by all later accesses. Properties return a provider's Value, while the two
 * Create methods ask their provider for an object on every call.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Options;
using PELTELOR.ElreVia.Core.TargetSettings;
using PELTELOR.ElreVia.DeviceEditorSoftMotion;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.LibManObject;

namespace PELTELOR.ElreVia.SoftMotion
{
    internal static class APEnvironment
    {
        /// <summary>
        /// Lazy&lt;T&gt; in its default thread-safe mode runs this factory at most once, even when
        /// several threads touch the class together.
        /// </summary>
        private static readonly Lazy<DependencyBag> s_bag = new Lazy<DependencyBag>(() => new DependencyBag());

        public static ITargetSettingsManager TargetSettingsMgr => s_bag.Value.TargetSettingsMgrProvider.Value;
        public static ITargetSettingsProvider TargetSettingsProvider => s_bag.Value.TargetSettingsProviderProvider.Value;
        public static string ProfileName => s_bag.Value.ProfileInformation.ProfileName;
        public static IObjectManager8 ObjectMgr => s_bag.Value.ObjectMgrProvider.Value;
        public static IMessageStorage MessageStorage => s_bag.Value.MessageStorageProvider.Value;
        public static IEngine10 Engine => s_bag.Value.EngineProvider.Value;
        public static ICompilerVersionManager6 CompilerVersionMgr => s_bag.Value.CompilerVersionMgrProvider.Value;
        public static IOptionStorage OptionStorage => s_bag.Value.OptionStorageProvider.Value;
        /// <summary>
        /// Goes through the provider's Create on each call instead of reading a Value, unlike the
        /// neighbouring properties.
        /// </summary>
        public static IStandardCommand CreateCleanAllCommand() => s_bag.Value.CleanAllCommandProvider.Create();
        public static Guid CleanAllCommandTypeGuid => s_bag.Value.CleanAllCommandProvider.TypeGuid;
        public static ILibraryLoader12 LibraryLoader => s_bag.Value.LibraryLoaderProvider.Value;
        public static IDeviceManager DeviceMgr => s_bag.Value.DeviceMgrProvider.Value;
        public static ISoftMotionProfileMgr2 SoftMotionProfileMgr => s_bag.Value.SoftMotionProfileMgrProvider.Value;
        public static IEnumerable<ISoftMotionDisableHook> SoftMotionDisableHooks => s_bag.Value.SoftMotionDisableHooksProvider.Value;
        public static IMessageServiceWithKeys MessageService => s_bag.Value.MessageServiceProvider.Value;
        public static IObjectFactory CreateDeviceObjectFactory() => s_bag.Value.DeviceObjectFactoryProvider.Create();
        public static IStaticSoftMotionEditor4 StaticSoftMotionEditor => s_bag.Value.StaticSoftMotionEditorProvider.Value;
    }
}
