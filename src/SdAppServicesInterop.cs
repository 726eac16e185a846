using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Text;
namespace Jalmetro.ApplicationServices
{
    internal class SdAppServicesInterop
    {
        /// <summary>
        /// This should be called when an application or game starts. This will immediately return to the 
        /// caller, however the background scheduler will perform periodic checks. You may only call this 
        /// method one time per process.
        /// </summary>
        /// <param name="prodId">The unique application identifier.</param>
        /// <param name="productName">The product name. For example "Fences". This is also the name 
        /// used for daily web requests.</param>
        /// <param name="companyName">The company name.</param>
        /// <param name="productVersion">The version of the client. Examples should be in the format "1.0.0.0".</param>
        /// <returns>
        /// On success Result.Success is returned. In the event that any of the parameters passed 
        /// are not valid Result.InvalidArgument is returned. If the call to Initialize() was unable to 
        /// allocate enough memory for the initial setup of the top level SdAppServices object then 
        /// Result.OutOfMemroryError is returned. If initialization fails Result.InitFailed is returned and 
        /// the call to IsInUse() will continue to return false. This error can occur if either x64/x86 dlls are 
        /// missing, if either are compiled incorrectly, have any unmet dependencies, or are somehow preventing from 
        /// executing (disabled, blocked, corrupt). It is recommended you call GetLastError() for more information. In the 
        /// case that you call GetLastError() it will return an actual Windows error which you should handle accordingly 
        /// as if the error occured within your own application (i.e. print it with FormatMessage()).
        /// </returns>
		[DllImport("SdAppServices.dll", EntryPoint = "#1", CallingConvention=CallingConvention.Cdecl)]
		private static extern Result Initialize_x86(int prodId, [In, MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="Jalmetro.ApplicationServices.UTF8StringMarshaler")] string productName, [In, MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="Jalmetro.ApplicationServices.UTF8StringMarshaler")] string companyName, [In, MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="Jalmetro.ApplicationServices.UTF8StringMarshaler")] string productVersion);

		/// <summary>
		/// Each native function is declared twice with the same export ordinal, once per library
		/// file. Only the declaration matching the process bitness is ever called, so the other
		/// library never has to be present.
		/// </summary>
		[DllImport("SdAppServices_x64.dll", EntryPoint = "#1", CallingConvention=CallingConvention.Cdecl)]
		private static extern Result Initialize_x64(int prodId, [In, MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Jalmetro.ApplicationServices.UTF8StringMarshaler")] string productName, [In, MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Jalmetro.ApplicationServices.UTF8StringMarshaler")] string companyName, [In, MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Jalmetro.ApplicationServices.UTF8StringMarshaler")] string productVersion);

        /// <summary>
        /// This should be called when an application or game starts. This will immediately return to the caller, however the background 
        /// scheduler will perform periodic checks. You may only call this method one time per process.
        /// </summary>
        /// <returns>
        /// On success Result.Success is returned. In the event that the call to Initialize() did not succeed Result.NotInitialized is returned.
        /// </returns>
		[DllImport("SdAppServices.dll", EntryPoint = "#2", CallingConvention=CallingConvention.Cdecl)]
		private static extern Result StartScheduler_x86(ScheduleFlags flags);

		[DllImport("SdAppServices_x64.dll", EntryPoint = "#2", CallingConvention=CallingConvention.Cdecl)]
		private static extern Result StartScheduler_x64(ScheduleFlags flags);

        /// <summary>
        /// Returns the value of a property on the client-side.
        /// </summary>
        /// <remarks>
        /// For any of the following Get/Set configuration methods you may call them at any time. All updates to any instance of SdAppServices are thread and process-safe, and they will be acknowledged by the scheduler immediately. 
        /// The scheduler is responsible for maintaining the registration and client cache as well as handling the execution of http requests required for operations such as accounts or trial activation, license verification, etc.
        /// </remarks>
        /// <param name="key">The name of the property you want to retrieve.</param>
        /// <param name="value">IN the event that the method succeeds "value" will contain the property value.</param>
        /// <returns>
        /// On success Result.Success is returned. In the event that no properties are available 
        /// Result.NoMoreProperties is returned. If Initialize() was not called Result.NotInitialized is 
        /// eturned.
        /// </returns>
        [DllImport("SdAppServices.dll", EntryPoint = "#3", CallingConvention=CallingConvention.Cdecl)]
		private static extern Result GetProperty_x86([In, MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="Jalmetro.ApplicationServices.UTF8StringMarshaler")] string key, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="Jalmetro.ApplicationServices.UTF8StringBuilderMarshaler")] StringBuilder value, ref uint valueSize);

		/// <summary>
		/// The size is passed by reference as ulong here and as uint in the x86 declaration,
		/// matching the pointer-sized length each library expects. It carries the buffer size in
		/// and the needed size out.
		/// </summary>
		[DllImport("SdAppServices_x64.dll", EntryPoint = "#3", CallingConvention=CallingConvention.Cdecl)]
		private static extern Result GetProperty_x64([In, MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Jalmetro.ApplicationServices.UTF8StringMarshaler")] string key, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Jalmetro.ApplicationServices.UTF8StringBuilderMarshaler")] StringBuilder value, ref ulong valueSize);

        /// <summary>
        /// Returns the first available property on the client-side.
        /// </summary>
        /// <param name="key">The name of the property you want to retrieve.</param>
        /// <param name="value">IN the event that the method succeeds "value" will contain the property value.</param>
        /// <returns>
        /// On success Result.Success is returned. In the event that no properties are available 
        /// Result.NoMoreProperties is returned. If Initialize() was not called Result.NotInitialized is 
        /// returned.
        /// </returns>
        [DllImport("SdAppServices.dll", EntryPoint = "#4", CallingConvention=CallingConvention.Cdecl)]
		private static extern Result GetFirstProperty_x86([MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Jalmetro.ApplicationServices.UTF8StringBuilderMarshaler")] StringBuilder key, ref uint keySize, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="Jalmetro.ApplicationServices.UTF8StringBuilderMarshaler")] StringBuilder value, ref uint valueSize);

		[DllImport("SdAppServices_x64.dll", EntryPoint = "#4", CallingConvention = CallingConvention.Cdecl)]
		private static extern Result GetFirstProperty_x64([MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Jalmetro.ApplicationServices.UTF8StringBuilderMarshaler")] StringBuilder key, ref ulong keySize, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Jalmetro.ApplicationServices.UTF8StringBuilderMarshaler")] StringBuilder value, ref ulong valueSize);

        /// <summary>
        /// Returns the next available property on the client-side. 
        /// </summary>
        /// <param name="key">This should be an empty string on the first call.</param>
        /// <param name="value">This should be an empty string on the first call.</param>
        /// <returns>
        /// On success Result.Success is returned. In the event that no more properties are available 
        /// Result.NoMoreProperties is returned. If Initialize() was not called Result.NotInitialized 
        /// is returned.
        /// </returns>
        [DllImport("SdAppServices.dll", EntryPoint = "#5", CallingConvention=CallingConvention.Cdecl)]
		private static extern Result GetNextProperty_x86([MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="Jalmetro.ApplicationServices.UTF8StringBuilderMarshaler")] StringBuilder key, ref uint keySize, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="Jalmetro.ApplicationServices.UTF8StringBuilderMarshaler")] StringBuilder value, ref uint valueSize);

		[DllImport("SdAppServices_x64.dll", EntryPoint = "#5", CallingConvention=CallingConvention.Cdecl)]
		private static extern Result GetNextProperty_x64([MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Jalmetro.ApplicationServices.UTF8StringBuilderMarshaler")] StringBuilder key, ref ulong keySize, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Jalmetro.ApplicationServices.UTF8StringBuilderMarshaler")] StringBuilder value, ref ulong valueSize);

        /// <summary>
        /// Invokes an instance of the default browser and controls its dimensions based on the 'ui' parameter.
        /// </summary>
        /// <param name="ui">The URL you want to display in the browser.</param>
        /// <returns>
        /// On success Result.Success is returned. In the event that 'ui' is empty Result.InvalidArgument is retunred.
        /// </returns>
        [DllImport("SdAppServices.dll", EntryPoint = "#6", CallingConvention=CallingConvention.Cdecl)]
		private static extern Result ShowUi_x86([In, MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="Jalmetro.ApplicationServices.UTF8StringMarshaler")] string ui);

		[DllImport("SdAppServices_x64.dll", EntryPoint = "#6", CallingConvention=CallingConvention.Cdecl)]
		private static extern Result ShowUi_x64([In, MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="Jalmetro.ApplicationServices.UTF8StringMarshaler")] string ui);

		/// <summary>
		/// The external url to be loaded in the browser window.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
		public struct UiDefinition
		{
			/// <summary>
			/// Marshalled inline as a fixed 2048-character ANSI buffer, so a longer value is
			/// truncated on the way in and the structure size never changes.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 2048)]
			public string url;

			public UiType type;

			public int width;

			public int height;

			public int timeoutSeconds;

			public int titleBarHeight;

			/// <summary>
			/// Marshalled as one byte rather than the default four-byte Win32 BOOL, to match the
			/// native layout. Changing this would shift the size of the structure.
			/// </summary>
			[MarshalAs(UnmanagedType.I1)]
			public bool alwaysOnTop;
		};

        /// <summary>
        /// This function returns a UiDefinition which conforms to the requirements of the key. For example, if you set
        /// a window's dimensions to be specified in the key, calls to this will return the dimensions. You must call ShowUi() 
        /// only if you intend to show the URL provided in SdAppServices::UiDefinition::url. SdAppServices::UiDefinition turns 
        /// out to be a very useful aspect of the SAS since it defines the async requirement of SAS::ShowUi() as well as the UI called.
        /// 
        /// Use this method to retrieve dependency URLs for activation, license verification or the End User License Agreement.
        /// 
        /// 
        /// Allowable URLs: All strings must be enclosed with <>
        /// </summary>
        /// <param name="key">The URL query string.</param>
        /// <example>
        /// licenses/eula.htm
        /// admin/buy/serial.aspx
        /// please see their associated dependencies in the IIS server
        /// </example>
        [DllImport("SdAppServices.dll", EntryPoint = "#7", CallingConvention=CallingConvention.Cdecl)]
		private static extern Result GetUiDefinition_x86([In, MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="Jalmetro.ApplicationServices.UTF8StringMarshaler")] string key, ref UiDefinition uiDef);

		[DllImport("SdAppServices_x64.dll", EntryPoint = "#7", CallingConvention=CallingConvention.Cdecl)]
		private static extern Result GetUiDefinition_x64([In, MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Jalmetro.ApplicationServices.UTF8StringMarshaler")] string key, ref UiDefinition uiDef);

		[DllImport("SdAppServices.dll", EntryPoint = "#8", CallingConvention=CallingConvention.Cdecl)]
		private static extern Result ReadPackageFile_x86([In, MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="Jalmetro.ApplicationServices.UTF8StringMarshaler")] string fileName, uint offset, IntPtr data, ref uint length);

		[DllImport("SdAppServices_x64.dll", EntryPoint = "#8", CallingConvention=CallingConvention.Cdecl)]
		private static extern Result ReadPackageFile_x64([In, MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Jalmetro.ApplicationServices.UTF8StringMarshaler")] string fileName, uint offset, IntPtr data, ref ulong length);

		private static object mLicenseChangeCallbackLock = new object();
		/// <summary>
		/// Holding the delegate in a static field keeps it reachable for the life of the process,
		/// so the garbage collector cannot reclaim it while the native library still holds the
		/// function pointer made from it.
		/// </summary>
		private static LicenseChangedDelegate mStaticLicenseChangedDelegate = OnLicenseChanged;
		/// <summary>
		/// Counter used as an opaque context value. Each registration takes the current value and
		/// then advances it by one, so the first callback gets 0, the next 1, and so on.
		/// </summary>
		private static IntPtr mNextLicenseChangedKey = IntPtr.Zero;
		/// <summary>
		/// Maps each context value passed to the native library back to the managed callback that
		/// should receive it.
		/// </summary>
		private static Dictionary<IntPtr, Sas.LicenseChangedDelegate> mLicenseChangedCallbackDictionary = new Dictionary<IntPtr, Sas.LicenseChangedDelegate>();

        /// <summary>
        /// Assigned on initialization as a thread safe LicenseChangedDelegate. Registers the callback with the internal SdAppServices object, and unregisters when the object is destroyed. This is expected to be called any time the license state
        /// changes (on startup when the license status is calculated from the cache, when a license verification is succesful, when a new activation was made, or when SdAppServices::ActivationStatusCode is returned by SdAppServices::VerifyActivation()).
        /// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void LicenseChangedDelegate(IntPtr context);

		/// <summary>
		/// Runs on whatever thread the native library fires from. The context pointer handed back
		/// is only a key into the dictionary, never a real address, so it is looked up rather than
		/// dereferenced.
		/// </summary>
		private static void OnLicenseChanged(IntPtr context)
		{
			Sas.LicenseChangedDelegate del;
			bool found;
			lock (mLicenseChangeCallbackLock)
			{
				found = mLicenseChangedCallbackDictionary.TryGetValue(context, out del);
			}
			// A key with no entry is ignored, so a callback arriving for an unknown context does
			// nothing.
			if ( found )
			{
				del();
			}
		}

        /// <summary>
        /// Sets a callback to be invoked during a call to SdAppServices::VerifyActivation() when the result is SdAppServices::Result::ActivationStatusCode. 
        /// </summary>
        /// <param name="callback">A callback (delegate) to be called when the activation status code is returned from verification.</param>
        /// <returns>
        /// At this time Result.Success is always returned.
        /// </returns>
        [DllImport("SdAppServices.dll", EntryPoint = "#31", CallingConvention=CallingConvention.Cdecl)]
		private static extern Result SetLicenseChangeCallback_x86(LicenseChangedDelegate callback, IntPtr context);

		[DllImport("SdAppServices_x64.dll", EntryPoint = "#31", CallingConvention=CallingConvention.Cdecl)]
		private static extern Result SetLicenseChangeCallback_x64(LicenseChangedDelegate callback, IntPtr context);

		[DllImport("SdAppServices.dll", EntryPoint = "#32", CallingConvention=CallingConvention.Cdecl)]
		private static extern Result SetStoredTrialEmail_x86([In, MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="Jalmetro.ApplicationServices.UTF8StringMarshaler")] string email);

		[DllImport("SdAppServices_x64.dll", EntryPoint = "#32", CallingConvention=CallingConvention.Cdecl)]
		private static extern Result SetStoredTrialEmail_x64([In, MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Jalmetro.ApplicationServices.UTF8StringMarshaler")] string email);

		/// <summary>
		/// This structure is used for requests to the SAS server as well as containing the current state of the product definition, its license state, and the scheduler messages (SdAppServices::SchedulerMessageID).
		/// </summary>
		public struct ActivationRequest
		{
            // Not in use
			public int productId;

            // Not in use
            public IntPtr licenseState;   //SdAppServices::LicenseState*

            // Not in use
            public IntPtr activation;     //SdAppServices::ActivationInfo*

            // Not in use
			public IntPtr expiration;     //SdAppServices::ExpirationInfo*
		};
		/// <summary>
		/// Blocking procedure for verifying licenses. This call will invoke the verification state regardless of the local cache, however it will not update the cache. 
		/// It is up to the scheduler to initiated licensing verification and keep the cache updated.
		/// </summary>
		/// <param name="request">A pointer to an SdAppServices::ActivationRequest structure that will contain the updated 
		/// fields after the verification has completed.</param>
		/// <returns>
		/// On success Result.Success is returned. In the event that Initialize() was not yet performed Result.NotInitialized is returned. 
		/// In the event that there were no more request the function returns Result.NoMoreRequest. In the event that an internal HTTP GET fails, Result.TimedOut will be returned. 
		/// This method may also return any range of errors found in SdAppServices::Result.
		/// </returns>
		[DllImport("SdAppServices.dll", EntryPoint = "#9", CallingConvention=CallingConvention.Cdecl)]
		private static extern Result VerifyActivation_x86(ref ActivationRequest request, uint featureCount);

		[DllImport("SdAppServices_x64.dll", EntryPoint = "#9", CallingConvention=CallingConvention.Cdecl)]
		private static extern Result VerifyActivation_x64(ref ActivationRequest request, ulong featureCount);

        /// <summary>
        /// Stores the email and password to the registry.
        /// </summary>
        /// <param name="email">Your account's email address.</param>
        /// <param name="password">Your account's password.</param>
        /// <returns>
        /// At this time Result.Success is always returned.
        /// </returns>
        [DllImport("SdAppServices.dll", EntryPoint = "#10", CallingConvention=CallingConvention.Cdecl)]
		private static extern Result SetStoredCredentials_x86([In, MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="Jalmetro.ApplicationServices.UTF8StringMarshaler")] string email, [In, MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="Jalmetro.ApplicationServices.UTF8StringMarshaler")] string password);

		[DllImport("SdAppServices_x64.dll", EntryPoint = "#10", CallingConvention=CallingConvention.Cdecl)]
		private static extern Result SetStoredCredentials_x64([In, MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Jalmetro.ApplicationServices.UTF8StringMarshaler")] string email, [In, MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Jalmetro.ApplicationServices.UTF8StringMarshaler")] string password);

        /// <summary>
        /// Retrieves the stored email and password. 
        /// </summary>
        /// <param name="email">If the call to SdAppServices::GetStoredCredentials() succeeds, this value will contain the email. Otherwise it will be left unmodified.</param>
        /// <param name="password">If the call to SdAppServices::GetStoredCredentials() succeeds, this value will contain the password. Otherwise it will be left unmodified.</param>
        /// <returns>
        /// At this time Result.Success is always returned.
        /// </returns>
        [DllImport("SdAppServices.dll", EntryPoint = "#11", CallingConvention=CallingConvention.Cdecl)]
		private static extern Result GetStoredCredentials_x86([MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="Jalmetro.ApplicationServices.UTF8StringBuilderMarshaler")] StringBuilder email, ref uint emailSize, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="Jalmetro.ApplicationServices.UTF8StringBuilderMarshaler")] StringBuilder password, ref uint passwordSize);

		[DllImport("SdAppServices_x64.dll", EntryPoint = "#11", CallingConvention = CallingConvention.Cdecl)]
		private static extern Result GetStoredCredentials_x64([MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Jalmetro.ApplicationServices.UTF8StringBuilderMarshaler")] StringBuilder email, ref ulong emailSize, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Jalmetro.ApplicationServices.UTF8StringBuilderMarshaler")] StringBuilder password, ref ulong passwordSize);

        /// <summary>
        /// Sets a bool value in the registry on a per-user-basis. For example, SdAppServices_OptionOfferUpdates. The values usually have no
        /// special meaning to the SAS library, but are used to store common users settings used in SAS method implementation. Setting a user setting
        /// will not cause any SAS method to be invoked (such as the updater). The flags you may pass match those of the enum: SchedulerMessageID. You
        /// should not set these siliently as they may prevent the http request from behaving as expected, instead you should prompt the user and perform
        /// requests within SdAppServices::ShowUi(). This method will not set or retrieve values if the current process is not under a user context. For
        /// example, if the SAS library is being called from a Windows Service and no user is logged in. In some cases, this is expected and SAS methods
        /// should still perform unrestricted behavior. As an example, a system level tool may still want to ensure they are up to date or still schedule an upload 
        /// of anonymous usage stats even when no user is logged in.
        /// </summary>
        /// <param name="flags">Combination of SdAppServices::ScheduleFlags. At this time, only SdAppServices::SdAppServices_OptionOfferUpdates, and SdAppServices::SdAppServices_OptionOfferNews are supported.</param>
        /// <param name="option">The setting for the user option.</param>
        /// <returns>
        /// At this time Result.Success is always returned.
        /// </returns>
        [DllImport("SdAppServices.dll", EntryPoint = "#12", CallingConvention=CallingConvention.Cdecl)]
		private static extern Result SetUserOption_x86(ScheduleFlags flags, bool option);

		[DllImport("SdAppServices_x64.dll", EntryPoint = "#12", CallingConvention=CallingConvention.Cdecl)]
		private static extern Result SetUserOption_x64(ScheduleFlags flags, bool option);

        /// <summary>
        /// Retrieves a user option which is set with SdAppServices::SetUserOption().
        /// </summary>
        /// <param name="flags">Combination of SdAppServices::ScheduleFlags. At this time, only SdAppServices::SdAppServices_OptionOfferUpdates, and SdAppServices::SdAppServices_OptionOfferNews are supported.</param>
        /// <param name="option">A pointer to a bool which will contain the returned setting.</param>
        /// <returns>
        /// At this time Result.Success is always returned. On failure, the call to SdAppServices::GetUserOption() defaults all flags to true.
        /// </returns>
        [DllImport("SdAppServices.dll", EntryPoint = "#13", CallingConvention=CallingConvention.Cdecl)]
		private static extern Result GetUserOption_x86(ScheduleFlags flags, ref bool option);

		[DllImport("SdAppServices_x64.dll", EntryPoint = "#13", CallingConvention=CallingConvention.Cdecl)]
		private static extern Result GetUserOption_x64(ScheduleFlags flags, ref bool option);

        /// <summary>
        /// This method stops the scheduler
        /// </summary>
        [DllImport("SdAppServices.dll", EntryPoint = "#14", CallingConvention=CallingConvention.Cdecl)]
		private static extern Result StopScheduler_x86();

		[DllImport("SdAppServices_x64.dll", EntryPoint = "#14", CallingConvention=CallingConvention.Cdecl)]
		private static extern Result StopScheduler_x64();

        /// <summary>
        /// Retrieves the last used email address for trials or accounts.
        /// </summary>
        /// <param name="email">On success contains the last used trial email address.</param>
        /// <returns>
        /// On success Result.Success is returned. In the event that the internal cache is empty the function returns 
        /// Result.NoData. If the call to Initialize() was not made Result.NotInitialized is returned.
        /// </returns>
		[DllImport("SdAppServices.dll", EntryPoint = "#15", CallingConvention=CallingConvention.Cdecl)]
		private static extern Result GetStoredTrialEmail_x86([MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="Jalmetro.ApplicationServices.UTF8StringBuilderMarshaler")] StringBuilder email, ref uint emailSize);

		[DllImport("SdAppServices_x64.dll", EntryPoint = "#15", CallingConvention=CallingConvention.Cdecl)]
		private static extern Result GetStoredTrialEmail_x64([MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="Jalmetro.ApplicationServices.UTF8StringBuilderMarshaler")] StringBuilder email, ref ulong emailSize);

        /// <summary>
        /// Adds an entry to the internal cache. This is a per-user setting stored in a HKEY_CURRENT_USER registry key and Documents\My Games directory. The internal documents directory
        /// stores a file corresponding to this name, while the registry store the key with the contents of the file encoded. The encoding format is a base64 encoding. Either is 
        /// first a base64 encode, while the latter is based on a base64 decode. In the file format, every line represents one cache item, all of which contain the same kinds of
        /// name-value pair containing settings related to SAS. Such as, last timestamps for updates or essential data supporting trial and license information.
        /// </summary>
        /// <param name="key">The name you are adding to the cache, case sensitive.</param>
        /// <param name="value">The value you are adding to the cache.</param>
        /// <returns>
        /// On success Result.Success is returned. If Initialize() was not called Result.NotInitialized 
        /// is returned.
        /// </returns>
        [DllImport("SdAppServices.dll", EntryPoint = "#16", CallingConvention=CallingConvention.Cdecl)]
		private static extern Result SetCacheValue_x86([In, MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="Jalmetro.ApplicationServices.UTF8StringMarshaler")] string key, [In, MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="Jalmetro.ApplicationServices.UTF8StringMarshaler")] string value);

		[DllImport("SdAppServices_x64.dll", EntryPoint = "#16", CallingConvention=CallingConvention.Cdecl)]
		private static extern Result SetCacheValue_x64([In, MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Jalmetro.ApplicationServices.UTF8StringMarshaler")] string key, [In, MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Jalmetro.ApplicationServices.UTF8StringMarshaler")] string value);

        /// <summary>
        /// Returns a value in the internal cache where key matches the key passed. The Internal cache may be read from the registry or the Documents directory (depending where it was set).
        /// </summary>
        /// <param name="key">The name you are retrieving from the cache, case sensitive.</param>
        /// <param name="value">The value of the key.</param>
        /// <returns>
        /// On success Result.Success is returned. In the event that the internal cache is empty the function returns 
        /// Result.NoData. If the call to Initialize() was not made Result.NotInitialized is returned.
        /// </returns>
        [DllImport("SdAppServices.dll", EntryPoint = "#17", CallingConvention=CallingConvention.Cdecl)]
		private static extern Result GetCacheValue_x86([In, MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="Jalmetro.ApplicationServices.UTF8StringMarshaler")] string key, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="Jalmetro.ApplicationServices.UTF8StringBuilderMarshaler")] StringBuilder value, ref uint valueSize);

		[DllImport("SdAppServices_x64.dll", EntryPoint = "#17", CallingConvention=CallingConvention.Cdecl)]
		private static extern Result GetCacheValue_x64([In, MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Jalmetro.ApplicationServices.UTF8StringMarshaler")] string key, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Jalmetro.ApplicationServices.UTF8StringBuilderMarshaler")] StringBuilder value, ref ulong valueSize);

        /// <summary>
        /// This allows you to retrieve the status of the last test for a client-side Internet connection. When the SAS is initialized a test for an Internet connection is performed, and the scheduler also 
        /// attempts to detect declarative changes to the infrastructure (for example, an intranet SAS server).
        /// </summary>
        /// <param name="connected">If there is an internet connection available this var will be populated with 'true', otherwise 'false'.</param>
        /// <returns>
        /// At this time Result.Success is always returned.
        /// </returns>
        [DllImport("SdAppServices.dll", EntryPoint = "#18", CallingConvention=CallingConvention.Cdecl)]
		private static extern Result DetectConnection_x86(ref bool connected);

		[DllImport("SdAppServices_x64.dll", EntryPoint = "#18", CallingConvention=CallingConvention.Cdecl)]
		private static extern Result DetectConnection_x64(ref bool connected);

		// The following overloads are for keeping activation code out of the SAS lib 
		[DllImport("SdAppServices.dll", EntryPoint = "#19", CallingConvention=CallingConvention.Cdecl)]
		private static extern Result StartTrial_x86([In, MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="Jalmetro.ApplicationServices.UTF8StringMarshaler")] string email);

		[DllImport("SdAppServices_x64.dll", EntryPoint = "#19", CallingConvention=CallingConvention.Cdecl)]
		private static extern Result StartTrial_x64([In, MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Jalmetro.ApplicationServices.UTF8StringMarshaler")] string email);

		[DllImport("SdAppServices.dll", EntryPoint = "#20", CallingConvention=CallingConvention.Cdecl)]
		private static extern Result ActivateAccount_x86([In, MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="Jalmetro.ApplicationServices.UTF8StringMarshaler")] string email, [In, MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="Jalmetro.ApplicationServices.UTF8StringMarshaler")] string password);

		[DllImport("SdAppServices_x64.dll", EntryPoint = "#20", CallingConvention=CallingConvention.Cdecl)]
		private static extern Result ActivateAccount_x64([In, MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Jalmetro.ApplicationServices.UTF8StringMarshaler")] string email, [In, MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Jalmetro.ApplicationServices.UTF8StringMarshaler")] string password);

		[DllImport("SdAppServices.dll", EntryPoint = "#21", CallingConvention=CallingConvention.Cdecl)]
		private static extern Result ActivateSerial_x86([In, MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="Jalmetro.ApplicationServices.UTF8StringMarshaler")] string email, [In, MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="Jalmetro.ApplicationServices.UTF8StringMarshaler")] string serial);

		[DllImport("SdAppServices_x64.dll", EntryPoint = "#21", CallingConvention=CallingConvention.Cdecl)]
		private static extern Result ActivateSerial_x64([In, MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Jalmetro.ApplicationServices.UTF8StringMarshaler")] string email, [In, MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Jalmetro.ApplicationServices.UTF8StringMarshaler")] string serial);

		[DllImport("SdAppServices.dll", EntryPoint = "#22", CallingConvention=CallingConvention.Cdecl)]
		private static extern Result SaveOfflineAccountActivationFile_x86([In, MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="Jalmetro.ApplicationServices.UTF8StringMarshaler")] string email, [In, MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="Jalmetro.ApplicationServices.UTF8StringMarshaler")] string password, [In, MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="Jalmetro.ApplicationServices.UTF8StringMarshaler")] string filename);

		[DllImport("SdAppServices_x64.dll", EntryPoint = "#22", CallingConvention=CallingConvention.Cdecl)]
		private static extern Result SaveOfflineAccountActivationFile_x64([In, MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Jalmetro.ApplicationServices.UTF8StringMarshaler")] string email, [In, MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Jalmetro.ApplicationServices.UTF8StringMarshaler")] string password, [In, MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Jalmetro.ApplicationServices.UTF8StringMarshaler")] string filename);

		[DllImport("SdAppServices.dll", EntryPoint = "#23", CallingConvention=CallingConvention.Cdecl)]
		private static extern Result SaveOfflineSerialActivationFile_x86([In, MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="Jalmetro.ApplicationServices.UTF8StringMarshaler")] string email, [In, MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="Jalmetro.ApplicationServices.UTF8StringMarshaler")] string serial, [In, MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="Jalmetro.ApplicationServices.UTF8StringMarshaler")] string filename);

		[DllImport("SdAppServices_x64.dll", EntryPoint = "#23", CallingConvention=CallingConvention.Cdecl)]
		private static extern Result SaveOfflineSerialActivationFile_x64([In, MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Jalmetro.ApplicationServices.UTF8StringMarshaler")] string email, [In, MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Jalmetro.ApplicationServices.UTF8StringMarshaler")] string serial, [In, MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Jalmetro.ApplicationServices.UTF8StringMarshaler")] string filename);

		[DllImport("SdAppServices.dll", EntryPoint = "#24", CallingConvention=CallingConvention.Cdecl)]
		private static extern Result OfflineActivate_x86([In, MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="Jalmetro.ApplicationServices.UTF8StringMarshaler")] string filename);

		[DllImport("SdAppServices_x64.dll", EntryPoint = "#24", CallingConvention=CallingConvention.Cdecl)]
		private static extern Result OfflineActivate_x64([In, MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Jalmetro.ApplicationServices.UTF8StringMarshaler")] string filename);

        /// <summary>
        /// Logs a *.txt file to a disk. This is intended for troubleshooting support-related activation issues.
        /// </summary>
        /// <param name="filename">A full path and filename to log an activation to disk for troubleshooting.</param>
        /// <returns>On success Result.Success is returned. Otherwise a Result.InvalidArgument value is returned.</returns>
        [DllImport("SdAppServices.dll", EntryPoint = "#26", CallingConvention=CallingConvention.Cdecl)]
		private static extern Result AddFileLog_x86([In, MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="Jalmetro.ApplicationServices.UTF8StringMarshaler")] string filename);

		[DllImport("SdAppServices_x64.dll", EntryPoint = "#26", CallingConvention=CallingConvention.Cdecl)]
		private static extern Result AddFileLog_x64([In, MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Jalmetro.ApplicationServices.UTF8StringMarshaler")] string filename);

		/// <summary>
		/// Gets a localized description of the product identified by SdAppServices_ProductKey. 
		/// </summary>
		/// <param name="productId">A unique id defined in the product's package file (dlo_sas.dat).</param>
		/// <param name="description">The key description (currently to be used with the Windows Installer).</param>
		/// <returns>On success the function returns Result::Success. 
		/// Whenever the package file is changed the old one should be deleted.</returns>
		[DllImport("SdAppServices.dll", EntryPoint = "#27", CallingConvention=CallingConvention.Cdecl)]
		private static extern Result GetProductDescription_x86(int productId, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="Jalmetro.ApplicationServices.UTF8StringBuilderMarshaler")] StringBuilder description, ref uint descriptionSize);

		[DllImport("SdAppServices_x64.dll", EntryPoint = "#27", CallingConvention=CallingConvention.Cdecl)]
		private static extern Result GetProductDescription_x64(int productId, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Jalmetro.ApplicationServices.UTF8StringBuilderMarshaler")] StringBuilder description, ref ulong descriptionSize);

        /// <summary>
        /// Use this method repeatedly to retrieve all of the the product descriptions specified in the package file.
        /// </summary>
        /// <param name="productId">A unique id defined in the product's package file (dlo_sas.dat).</param>
        /// <param name="description">This description of the product.</param>
        /// <returns>
        /// On success Result.Success is returned. In the event that there are no descriptions found Result.NotFound is returned.
        /// In the event that there are no more descriptions avaiable Result.NoMoreData is returned.
        /// </returns>
        [DllImport("SdAppServices.dll", EntryPoint = "#28", CallingConvention=CallingConvention.Cdecl)]
		private static extern Result GetFirstProductDescription_x86(ref int productId, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="Jalmetro.ApplicationServices.UTF8StringBuilderMarshaler")] StringBuilder description, ref uint descriptionSize);

		[DllImport("SdAppServices_x64.dll", EntryPoint = "#28", CallingConvention=CallingConvention.Cdecl)]
		private static extern Result GetFirstProductDescription_x64(ref int productId, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Jalmetro.ApplicationServices.UTF8StringBuilderMarshaler")] StringBuilder description, ref ulong descriptionSize);


        // This function is used to iterate through the values

        [DllImport("SdAppServices.dll", EntryPoint = "#29", CallingConvention=CallingConvention.Cdecl)]
		private static extern Result GetNextProductDescription_x86(ref int productId, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="Jalmetro.ApplicationServices.UTF8StringBuilderMarshaler")] StringBuilder description, ref uint descriptionSize);

		[DllImport("SdAppServices_x64.dll", EntryPoint = "#29", CallingConvention=CallingConvention.Cdecl)]
		private static extern Result GetNextProductDescription_x64(ref int productId, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Jalmetro.ApplicationServices.UTF8StringBuilderMarshaler")] StringBuilder description, ref ulong descriptionSize);

        /// <summary>
        /// Retrieves timestamps for licensing and registration.
        /// </summary>
        /// <param name="productId">A unique id defined in the product's package file (dlo_sas.dat).</param>
        /// <param name="type">Defines whether you retrieve the license or registration timestamp.</param>
        /// <param name="time">
        /// This timestamp is the time (in seconds) elapsed since midnight (00:00:00), January 1, 1970 for when the product was registered or activated. 
        /// If the product is a trial, the timestamp is for when the trial was first started. If something is offline, the last updated local time is returned.
        /// </param>
        /// <returns>
        /// On success Result.Success is returned. In the event that the license is a full-time non-trial copy Result.NoData is returned. If there is no local cache 
        /// (HKEY_CURRENT_USER\Software\Jalmetro\<Your Jalmetro Directory>) Result.NoData is returned. In the event that Initialize() has yet been called Result.NotInitialized.
        /// </returns>
        [DllImport("SdAppServices.dll", EntryPoint = "#30", CallingConvention=CallingConvention.Cdecl)]
		private static extern Result GetTimestamp_x86(int productId, TimestampType type, ref long time);

		[DllImport("SdAppServices_x64.dll", EntryPoint = "#30", CallingConvention=CallingConvention.Cdecl)]
		private static extern Result GetTimestamp_x64(int productId, TimestampType type, ref long time);

        /// <summary>
        /// Deletes all cache entries from the registry and Documents directory.
        /// </summary>
        /// <returns>
        /// At this time Result.Success is always returned.
        /// </returns>
        [DllImport("SdAppServices.dll", EntryPoint = "#33", CallingConvention=CallingConvention.Cdecl)]
		private static extern Result DeactivateLocalMachine_x86();

		[DllImport("SdAppServices_x64.dll", EntryPoint = "#33", CallingConvention=CallingConvention.Cdecl)]
		private static extern Result DeactivateLocalMachine_x64();

        /// <summary>
        /// Gets the trial token.
        /// </summary>
		[DllImport("SdAppServices.dll", EntryPoint = "#34", CallingConvention=CallingConvention.Cdecl)]
		private static extern Result GetTrialRequestToken_x86([MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="Jalmetro.ApplicationServices.UTF8StringBuilderMarshaler")] StringBuilder token, ref uint tokenSize);

		[DllImport("SdAppServices_x64.dll", EntryPoint = "#34", CallingConvention=CallingConvention.Cdecl)]
		private static extern Result GetTrialRequestToken_x64([MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Jalmetro.ApplicationServices.UTF8StringBuilderMarshaler")] StringBuilder token, ref ulong tokenSize);

		[DllImport("SdAppServices.dll", EntryPoint = "#35", CallingConvention=CallingConvention.Cdecl)]
		private static extern Result GetCustomErrorMessage_x86([MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="Jalmetro.ApplicationServices.UTF8StringBuilderMarshaler")] StringBuilder message, ref uint messageSize);

		[DllImport("SdAppServices_x64.dll", EntryPoint = "#35", CallingConvention=CallingConvention.Cdecl)]
		private static extern Result GetCustomErrorMessage_x64([MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Jalmetro.ApplicationServices.UTF8StringBuilderMarshaler")] StringBuilder message, ref ulong messageSize);

		[DllImport("SdAppServices.dll", EntryPoint = "#37", CallingConvention=CallingConvention.Cdecl)]
		private static extern Result ReadPackageFileLocalized_x86([In, MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="Jalmetro.ApplicationServices.UTF8StringMarshaler")] string fileName, uint offset, IntPtr data, ref uint length);

		[DllImport("SdAppServices_x64.dll", EntryPoint = "#37", CallingConvention=CallingConvention.Cdecl)]
		private static extern Result ReadPackageFileLocalized_x64([In, MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Jalmetro.ApplicationServices.UTF8StringMarshaler")] string fileName, uint offset, IntPtr data, ref ulong length);

		[DllImport("SdAppServices.dll", EntryPoint = "#40", CallingConvention=CallingConvention.Cdecl)]
		private static extern Result ShowUiAsync_x86([In, MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="Jalmetro.ApplicationServices.UTF8StringMarshaler")] string ui);

		[DllImport("SdAppServices_x64.dll", EntryPoint = "#40", CallingConvention=CallingConvention.Cdecl)]
		private static extern Result ShowUiAsync_x64([In, MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Jalmetro.ApplicationServices.UTF8StringMarshaler")] string ui);

		[DllImport("SdAppServices.dll", EntryPoint = "#41", CallingConvention=CallingConvention.Cdecl)]
		private static extern Result ValidateLicense_x86();

		[DllImport("SdAppServices_x64.dll", EntryPoint = "#41", CallingConvention=CallingConvention.Cdecl)]
		private static extern Result ValidateLicense_x64();

		[DllImport("SdAppServices.dll", EntryPoint = "#42", CallingConvention=CallingConvention.Cdecl)]
		private static extern Result ShowHostedUi_x86([In, MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="Jalmetro.ApplicationServices.UTF8StringMarshaler")] string ui, IntPtr owner);

		[DllImport("SdAppServices_x64.dll", EntryPoint = "#42", CallingConvention=CallingConvention.Cdecl)]
		private static extern Result ShowHostedUi_x64([In, MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Jalmetro.ApplicationServices.UTF8StringMarshaler")] string ui, IntPtr owner);

        /// <summary>
        /// Retrieves the affiliate.
        /// </summary>
        /// <returns>Null if affiliate has not been specified previously, otherwise resulting from a query to the server.</returns>
		[DllImport("SdAppServices.dll", EntryPoint = "#45", CallingConvention=CallingConvention.Cdecl)]
		private static extern Result GetAffiliate_x86([MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="Jalmetro.ApplicationServices.UTF8StringBuilderMarshaler")] StringBuilder affiliate, ref uint affiliateSize);

		[DllImport("SdAppServices_x64.dll", EntryPoint = "#45", CallingConvention=CallingConvention.Cdecl)]
		private static extern Result GetAffiliate_x64([MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Jalmetro.ApplicationServices.UTF8StringBuilderMarshaler")] StringBuilder affiliate, ref ulong affiliateSize);

        /// <summary>
        /// Get the current version of the SAS library.
        /// </summary>
        /// <param name="version">The current version of the SAS library.</param>
        /// <returns>At this time Result.Success is always returned.</returns>
        [DllImport("SdAppServices.dll", EntryPoint = "#46", CallingConvention=CallingConvention.Cdecl)]
		private static extern Result GetSASVersion_x86([MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="Jalmetro.ApplicationServices.UTF8StringBuilderMarshaler")] StringBuilder version, ref uint versionSize);

		[DllImport("SdAppServices_x64.dll", EntryPoint = "#46", CallingConvention=CallingConvention.Cdecl)]
		private static extern Result GetSASVersion_x64([MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Jalmetro.ApplicationServices.UTF8StringBuilderMarshaler")] StringBuilder version, ref ulong versionSize);

        /// <summary>
        /// Deactivates a license registration from the local machine.
        /// </summary>
        /// <param name="email">The account email.</param>
        /// <param name="serial">The serial number associated to the email.</param>
        /// <param name="password">If invoking a deactivation via account/trial redemption, pass NULL. Otherwise pass 
        /// the password associated with the account.</param>
        [DllImport("SdAppServices.dll", EntryPoint = "#47", CallingConvention=CallingConvention.Cdecl)]
		private static extern Result DeactivateRegistration_x86([In, MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="Jalmetro.ApplicationServices.UTF8StringMarshaler")] string email, [In, MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="Jalmetro.ApplicationServices.UTF8StringMarshaler")] string serial, [In, MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="Jalmetro.ApplicationServices.UTF8StringMarshaler")] string password);

		[DllImport("SdAppServices_x64.dll", EntryPoint = "#47", CallingConvention=CallingConvention.Cdecl)]
		private static extern Result DeactivateRegistration_x64([In, MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Jalmetro.ApplicationServices.UTF8StringMarshaler")] string email, [In, MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Jalmetro.ApplicationServices.UTF8StringMarshaler")] string serial, [In, MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Jalmetro.ApplicationServices.UTF8StringMarshaler")] string password);

        /// <summary>
        /// Set a delegate that will be used to update the progress bar for an upate download.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void DownloadUpdateDelegate_x86(IntPtr context, bool complete, uint downloaded, uint totalBytes);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void DownloadUpdateDelegate_x64(IntPtr context, bool complete, ulong downloaded, ulong totalBytes);

		private static object mDownloadUpdateCallbackLock = new object();
		/// <summary>
		/// Static references keep both marshalled delegates alive while a download may still be
		/// reporting progress from native code.
		/// </summary>
		private static DownloadUpdateDelegate_x64 mStaticDownloadUpdateDelegate_x64 = OnDownloadUpdate_x64;
		private static DownloadUpdateDelegate_x86 mStaticDownloadUpdateDelegate_x86 = OnDownloadUpdate_x86;
		/// <summary>
		/// Works like the license counter: each DownloadUpdate call takes the current value as its
		/// context and advances it by one.
		/// </summary>
		private static IntPtr mNextDownloadUpdateKey = IntPtr.Zero;
		private static Dictionary<IntPtr, Sas.DownloadUpdateDelegate> mDownloadUpdateCallbackDictionary = new Dictionary<IntPtr, Sas.DownloadUpdateDelegate>();

		/// <summary>
		/// Called by the 64-bit library with 64-bit byte counts. The context value selects the
		/// caller's delegate.
		/// </summary>
		private static void OnDownloadUpdate_x64(IntPtr context, bool complete, ulong downloaded, ulong totalBytes)
		{
			Sas.DownloadUpdateDelegate del;
			bool found;
			lock (mDownloadUpdateCallbackLock)
			{
				found = mDownloadUpdateCallbackDictionary.TryGetValue(context, out del);
			}
			if ( found )
			{
				del(complete, downloaded, totalBytes);
			}
		}

		/// <summary>
		/// Called by the 32-bit library. The uint counts widen to whatever the managed delegate
		/// takes without loss.
		/// </summary>
		private static void OnDownloadUpdate_x86(IntPtr context, bool complete, uint downloaded, uint totalBytes)
		{
			Sas.DownloadUpdateDelegate del;
			bool found;
			lock (mDownloadUpdateCallbackLock)
			{
				found = mDownloadUpdateCallbackDictionary.TryGetValue(context, out del);
			}
			if ( found )
			{
				del(complete, downloaded, totalBytes);
			}
		}

		/// <summary>
		/// Starts a manual download of an update. The update status is generally determined by SystemFlags::CheckForUpdates. 
		/// </summary>
		[DllImport("SdAppServices.dll", EntryPoint = "#48", CallingConvention=CallingConvention.Cdecl)]
		private static extern Result DownloadUpdate_x86(DownloadUpdateDelegate_x86 callback, IntPtr context);

		[DllImport("SdAppServices_x64.dll", EntryPoint = "#48", CallingConvention=CallingConvention.Cdecl)]
		private static extern Result DownloadUpdate_x64(DownloadUpdateDelegate_x64 callback, IntPtr context);

        /// <summary>
        /// Installs the downloaded update.
        /// </summary>
        [DllImport("SdAppServices.dll", EntryPoint = "#49", CallingConvention=CallingConvention.Cdecl)]
		private static extern Result InstallUpdate_x86();

		[DllImport("SdAppServices_x64.dll", EntryPoint = "#49", CallingConvention=CallingConvention.Cdecl)]
		private static extern Result InstallUpdate_x64();

        [DllImport("SdAppServices.dll", EntryPoint = "#50", CallingConvention=CallingConvention.Cdecl)]
		private static extern Result ManualUpdateCheck_x86(IntPtr owner);

		[DllImport("SdAppServices_x64.dll", EntryPoint = "#50", CallingConvention=CallingConvention.Cdecl)]
		private static extern Result ManualUpdateCheck_x64(IntPtr owner);

        /// <summary>
        /// Retrieves the location of where feedback is to be requested.
        /// </summary>
        /// <param name="url">This will contain the URL of where to request feedback upon success.</param>
        /// <returns>At this time Result.Success is always returned.</returns>
        [DllImport("SdAppServices.dll", EntryPoint = "#53", CallingConvention=CallingConvention.Cdecl)]
		private static extern Result GetSurveyUrl_x86([MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="Jalmetro.ApplicationServices.UTF8StringBuilderMarshaler")] StringBuilder url, ref uint urlSize);

		[DllImport("SdAppServices_x64.dll", EntryPoint = "#53", CallingConvention=CallingConvention.Cdecl)]
		private static extern Result GetSurveyUrl_x64([MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Jalmetro.ApplicationServices.UTF8StringBuilderMarshaler")] StringBuilder url, ref ulong urlSize);

        ////////////////////////////////////////////////////////////////////////////////////////
        // SdAppServices::GetSignatureLocation()
        // 
        // Description: Retrieves the path on disk where <Your Company Name>/Signatures is
        // 
        // path - A pointer to a string object that will contain the path
        // 
        [DllImport("SdAppServices.dll", EntryPoint = "#56", CallingConvention=CallingConvention.Cdecl)]
		private static extern Result GetSignatureLocation_x86([MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="Jalmetro.ApplicationServices.UTF8StringBuilderMarshaler")] StringBuilder path, ref uint pathSize);

		[DllImport("SdAppServices_x64.dll", EntryPoint = "#56", CallingConvention=CallingConvention.Cdecl)]
		private static extern Result GetSignatureLocation_x64([MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Jalmetro.ApplicationServices.UTF8StringBuilderMarshaler")] StringBuilder path, ref ulong pathSize);

        ////////////////////////////////////////////////////////////////////////////////////////
        // SdAppServices::GetAccountUserName()
        // 
        // Description: Retrieves the username of the account
        // 
        // userName - A pointer to a string object that will contain the userName
        // userNameSize - A pointer to an unsigned long that will contain the size of userName
        // 
        [DllImport("SdAppServices.dll", EntryPoint = "#57", CallingConvention=CallingConvention.Cdecl)]
		private static extern Result GetAccountUserName_x86([MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="Jalmetro.ApplicationServices.UTF8StringBuilderMarshaler")] StringBuilder userName, ref uint userNameSize);

		[DllImport("SdAppServices_x64.dll", EntryPoint = "#57", CallingConvention=CallingConvention.Cdecl)]
		private static extern Result GetAccountUserName_x64([MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Jalmetro.ApplicationServices.UTF8StringBuilderMarshaler")] StringBuilder userName, ref ulong userNameSize);

        ////////////////////////////////////////////////////////////////////////////////////////
        // SdAppServices::SetAccountUserName()
        // 
        // Description: Sets the username of the account
        // 
        // userName - A pointer to a string that contains the userName
        // 
        [DllImport("SdAppServices.dll", EntryPoint = "#58", CallingConvention=CallingConvention.Cdecl)]
		private static extern Result SetAccountUserName_x86([In, MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="Jalmetro.ApplicationServices.UTF8StringMarshaler")] string userName);

		[DllImport("SdAppServices_x64.dll", EntryPoint = "#58", CallingConvention=CallingConvention.Cdecl)]
		private static extern Result SetAccountUserName_x64([In, MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Jalmetro.ApplicationServices.UTF8StringMarshaler")] string userName);

        ////////////////////////////////////////////////////////////////////////////////////////
        // SdAppServices::GetActivationType()
        // 
        // Description: Retrieves what type of registration there currently is, WEB or Serial.
        // Return(s): On success Result.Success is returned. In the event that the license is a 
        // full-time non-trial copy Result.NoData is returned. If there is no local cache 
        // (HKEY_CURRENT_USER\Software\Jalmetro\<Your Jalmetro Directory>) Result.NoData is returned. 
        // In the event that Initialize() has yet been called Result.NotInitialized.
        // 
        // activationType - A string object that will be modified with the type of the registration
        // activationTypeSize - A pointer to an unsigned long that will contain the size of activationType
        // 
        [DllImport("SdAppServices.dll", EntryPoint = "#59", CallingConvention=CallingConvention.Cdecl)]
		private static extern Result GetActivationType_x86([MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="Jalmetro.ApplicationServices.UTF8StringBuilderMarshaler")] StringBuilder activationType, ref uint activationTypeSize);

		[DllImport("SdAppServices_x64.dll", EntryPoint = "#59", CallingConvention=CallingConvention.Cdecl)]
		private static extern Result GetActivationType_x64([MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Jalmetro.ApplicationServices.UTF8StringBuilderMarshaler")] StringBuilder activationType, ref ulong activationTypeSize);

        ////////////////////////////////////////////////////////////////////////////////////////
        // SdAppServices::GetActivationInfo()
        // 
        // Description: Retrieves an id that is unique to the registration type. In the case of
        // of an account, it will be the account number. In the case of a serial / offline it will
        // be the serial number, and with a trial it will be the token.
        // 
        // activationId - A pointer to an integer that will contain the id
        // autoRenew - Whether or not it's an automatic serial renewal or not, only applicable on serials
        [DllImport("SdAppServices.dll", EntryPoint = "#61", CallingConvention=CallingConvention.Cdecl)]
		private static extern Result GetActivationInfo_x86(ref int activationId, ref bool autoRenew);

		[DllImport("SdAppServices_x64.dll", EntryPoint = "#61", CallingConvention=CallingConvention.Cdecl)]
		private static extern Result GetActivationInfo_x64(ref int activationId, ref bool autoRenew);

		/// <summary>
		/// True when the current process is 64-bit, from the size of a pointer.
		/// </summary>
		private static bool Is64BitProcess
		{
			get { return IntPtr.Size == 8; }
		}
		/// <summary>
		/// Chooses the library for the current bitness. The parameter comments above allow only one
		/// call per process.
		/// </summary>
		public static Result Initialize(int prodId, string productName, string companyName, string productVersion)
		{
			if (Is64BitProcess)
			{
				return Initialize_x64(prodId, productName, companyName, productVersion);
			}
			else
			{
				return Initialize_x86(prodId, productName, companyName, productVersion);
			}
		}

		public static Result StartScheduler(ScheduleFlags flags)
		{
			if (Is64BitProcess)
			{
				return StartScheduler_x64(flags);
			}
			else
			{
				return StartScheduler_x86(flags);
			}
		}

		/// <summary>
		/// Pattern shared by the string getters below: call once with a 512-character buffer, and
		/// if the native side reports BufferToSmall, retry once with a buffer of the size it
		/// returned. Any other result, including a second BufferToSmall, is passed back as is.
		/// </summary>
		public static Result GetProperty(string key, out string value)
		{
			Result res = Result.UnknownError;
			StringBuilder sb = new StringBuilder(512);
			if (Is64BitProcess)
			{
				// One more than the capacity is passed, leaving room for the terminating zero.
				// With the default buffer that is 512 + 1 = 513.
				ulong size = (ulong)sb.Capacity + 1;
				res = GetProperty_x64(key, sb, ref size);
				if (res == Result.BufferToSmall)
				{
					// At this point size holds the length the native side asked for, so the new
					// buffer is built from it.
					sb = new StringBuilder((int)size);
					size = (ulong)sb.Capacity + 1;
					res = GetProperty_x64(key, sb, ref size);
				}
			}
			else
			{
				uint size = (uint)(sb.Capacity + 1);
				res = GetProperty_x86(key, sb, ref size);
				if (res == Result.BufferToSmall)
				{
					sb = new StringBuilder((int)size);
					size = (uint)(sb.Capacity + 1);
					res = GetProperty_x86(key, sb, ref size);
				}
			}
			// On any failure the out value is an empty string rather than null, so callers can use
			// it without a null check.
			if ( res == Result.Success )
			{
				value = sb.ToString();
			}
			else
			{
				value = "";
			}
			return res;
		}

		/// <summary>
		/// Key and value share one call. If either buffer is too small both are reallocated from
		/// the sizes returned and the call is repeated.
		/// </summary>
		public static Result GetFirstProperty(out string key, out string value)
		{
			StringBuilder sbKey = new StringBuilder(512);
			StringBuilder sbValue = new StringBuilder(512);
			Result res = Result.UnknownError;
			if (Is64BitProcess)
			{
				ulong sizeKey = (ulong)sbKey.Capacity + 1;
				ulong sizeValue = (ulong)sbValue.Capacity + 1;
				res = GetFirstProperty_x64(sbKey, ref sizeKey, sbValue, ref sizeValue);
				if (res == Result.BufferToSmall)
				{
					sbKey = new StringBuilder((int)sizeKey);
					sbValue = new StringBuilder((int)sizeValue);
					sizeKey = (ulong)sbKey.Capacity + 1;
					sizeValue = (ulong)sbValue.Capacity + 1;
					res = GetFirstProperty_x64(sbKey, ref sizeKey, sbValue, ref sizeValue);
				}
			}
			else
			{
				uint sizeKey = (uint)(sbKey.Capacity + 1);
				uint sizeValue = (uint)(sbValue.Capacity + 1);
				res = GetFirstProperty_x86(sbKey, ref sizeKey, sbValue, ref sizeValue);
				if (res == Result.BufferToSmall)
				{
					sbKey = new StringBuilder((int)sizeKey);
					sbValue = new StringBuilder((int)sizeValue);
					sizeKey = (uint)(sbKey.Capacity + 1);
					sizeValue = (uint)(sbValue.Capacity + 1);
					res = GetFirstProperty_x86(sbKey, ref sizeKey, sbValue, ref sizeValue);
				}
			}
			if ( res == Result.Success )
			{
				key = sbKey.ToString();
				value = sbValue.ToString();
			}
			else
			{
				key = "";
				value = "";
			}
			return res;
		}
		/// <summary>
		/// Continues an enumeration started by GetFirstProperty. Iteration ends when the result is
		/// something other than Success, with key and value both empty.
		/// </summary>
		public static Result GetNextProperty(out string key, out string value)
		{
			StringBuilder sbKey = new StringBuilder(512);
			StringBuilder sbValue = new StringBuilder(512);
			Result res = Result.UnknownError;
			if (Is64BitProcess)
			{
				ulong sizeKey = (ulong)sbKey.Capacity + 1;
				ulong sizeValue = (ulong)sbValue.Capacity + 1;
				res = GetNextProperty_x64(sbKey, ref sizeKey, sbValue, ref sizeValue);
				if (res == Result.BufferToSmall)
				{
					sbKey = new StringBuilder((int)sizeKey);
					sbValue = new StringBuilder((int)sizeValue);
					sizeKey = (ulong)sbKey.Capacity + 1;
					sizeValue = (ulong)sbValue.Capacity + 1;
					res = GetNextProperty_x64(sbKey, ref sizeKey, sbValue, ref sizeValue);
				}
			}
			else
			{
				uint sizeKey = (uint)(sbKey.Capacity + 1);
				uint sizeValue = (uint)(sbValue.Capacity + 1);
				res = GetNextProperty_x86(sbKey, ref sizeKey, sbValue, ref sizeValue);
				if (res == Result.BufferToSmall)
				{
					sbKey = new StringBuilder((int)sizeKey);
					sbValue = new StringBuilder((int)sizeValue);
					sizeKey = (uint)(sbKey.Capacity + 1);
					sizeValue = (uint)(sbValue.Capacity + 1);
					res = GetNextProperty_x86(sbKey, ref sizeKey, sbValue, ref sizeValue);
				}
			}
			if ( res == Result.Success )
			{
				key = sbKey.ToString();
				value = sbValue.ToString();
			}
			else
			{
				key = "";
				value = "";
			}
			return res;
		}
		public static Result ShowUi(string ui)
		{
			if (Is64BitProcess)
			{
				return ShowUi_x64(ui);
			}
			else
			{
				return ShowUi_x86(ui);
			}
		}

		public static Result GetUiDefinition(string key, ref UiDefinition uiDef)
		{
			if (Is64BitProcess)
			{
				return GetUiDefinition_x64(key, ref uiDef);
			}
			else
			{
				return GetUiDefinition_x86(key, ref uiDef);
			}
		}

		/// <summary>
		/// Two-phase read: the first call passes a null buffer and a length of zero to learn the
		/// file's size, then an array of that length is allocated and filled by the second call.
		/// </summary>
		public unsafe static Result ReadPackageFile(string fileName, out byte[] data)
		{
			Result res = Result.UnknownError;
			if (Is64BitProcess)
			{
				ulong length = 0;
				res = ReadPackageFile_x64(fileName, 0, IntPtr.Zero, ref length);
				// The result of the sizing call is overwritten by the second call. A length of
				// zero gives an empty array.
				data = new byte[length];
				// fixed pins the array so the garbage collector cannot move it while native code
				// is writing into it.
				fixed (byte* p = data)
				{
					res = ReadPackageFile_x64(fileName, 0, (IntPtr)p, ref length);
				}
			}
			else
			{
				uint length = 0;
				res = ReadPackageFile_x86(fileName, 0, IntPtr.Zero, ref length);
				data = new byte[length];
				fixed (byte* p = data)
				{
					res = ReadPackageFile_x86(fileName, 0, (IntPtr)p, ref length);
				}
			}
			return res;
		}

		/// <summary>
		/// The feature count is always 1, matching the single ActivationRequest passed by
		/// reference.
		/// </summary>
		public static Result VerifyActivation(ref ActivationRequest request)
		{
			if (Is64BitProcess)
			{
				return VerifyActivation_x64(ref request, 1);
			}
			else
			{
				return VerifyActivation_x86(ref request, 1);
			}
		}

		public static Result SetStoredCredentials(string email, string password)
		{
			if (Is64BitProcess)
			{
				return SetStoredCredentials_x64(email, password);
			}
			else
			{
				return SetStoredCredentials_x86(email, password);
			}
		}

		public static Result GetStoredCredentials(out string email, out string password)
		{
			Result res = Result.UnknownError;
			StringBuilder sbEmail = new StringBuilder(512);
			StringBuilder sbPassword = new StringBuilder(512);
			if (Is64BitProcess)
			{
				ulong sizeEmail = (ulong)sbEmail.Capacity + 1;
				ulong sizePassword = (ulong)sbPassword.Capacity + 1;
				res = GetStoredCredentials_x64(sbEmail, ref sizeEmail, sbPassword, ref sizePassword);
				if (res == Result.BufferToSmall)
				{
					sbEmail = new StringBuilder((int)sizeEmail);
					sbPassword = new StringBuilder((int)sizePassword);
					sizeEmail = (ulong)sbEmail.Capacity + 1;
					sizePassword = (ulong)sbPassword.Capacity + 1;
					res = GetStoredCredentials_x64(sbEmail, ref sizeEmail, sbPassword, ref sizePassword);
				}
			}
			else
			{
				uint sizeEmail = (uint)(sbEmail.Capacity + 1);
				uint sizePassword = (uint)(sbPassword.Capacity + 1);
				res = GetStoredCredentials_x86(sbEmail, ref sizeEmail, sbPassword, ref sizePassword);
				if (res == Result.BufferToSmall)
				{
					sbEmail = new StringBuilder((int)sizeEmail);
					sbPassword = new StringBuilder((int)sizePassword);
					sizeEmail = (uint)(sbEmail.Capacity + 1);
					sizePassword = (uint)(sbPassword.Capacity + 1);
					res = GetStoredCredentials_x86(sbEmail, ref sizeEmail, sbPassword, ref sizePassword);
				}
			}
			if ( res == Result.Success )
			{
				email = sbEmail.ToString();
				password = sbPassword.ToString();
			}
			else
			{
				email = "";
				password = "";
			}
			return res;
		}

		public static Result SetUserOption(ScheduleFlags flags, bool option)
		{
			if (Is64BitProcess)
			{
				return SetUserOption_x64(flags, option);
			}
			else
			{
				return SetUserOption_x86(flags, option);
			}
		}

		public static Result GetUserOption(ScheduleFlags flags, out bool option)
		{
			// The out value must be assigned before it can be passed by ref. It stays false if the
			// native call does not write it.
			option = false;
			if (Is64BitProcess)
			{
				// The marshalled bool here uses the default four-byte form, not the one-byte form
				// used inside UiDefinition.
				return GetUserOption_x64(flags, ref option);
			}
			else
			{
				return GetUserOption_x86(flags, ref option);
			}
		}

		public static Result StopScheduler()
		{
			if (Is64BitProcess)
			{
				return StopScheduler_x64();
			}
			else
			{
				return StopScheduler_x86();
			}
		}

		public static Result GetStoredTrialEmail(out string email)
		{
			Result res = Result.UnknownError;
			StringBuilder sb = new StringBuilder(512);
			if (Is64BitProcess)
			{
				ulong size = (ulong)sb.Capacity + 1;
				res = GetStoredTrialEmail_x64(sb, ref size);
				if (res == Result.BufferToSmall)
				{
					sb = new StringBuilder((int)size);
					size = (ulong)sb.Capacity + 1;
					res = GetStoredTrialEmail_x64(sb, ref size);
				}
			}
			else
			{
				uint size = (uint)(sb.Capacity + 1);
				res = GetStoredTrialEmail_x86(sb, ref size);
				if (res == Result.BufferToSmall)
				{
					sb = new StringBuilder((int)size);
					size = (uint)(sb.Capacity + 1);
					res = GetStoredTrialEmail_x86(sb, ref size);
				}
			}
			if ( res == Result.Success )
			{
				email = sb.ToString();
			}
			else
			{
				email = "";
			}
			return res;
		}

		public static Result SetCacheValue(string key, string value)
		{
			if (Is64BitProcess)
			{
				return SetCacheValue_x64(key, value);
			}
			else
			{
				return SetCacheValue_x86(key, value);
			}
		}

		public static Result GetCacheValue(string key, out string value)
		{
			Result res = Result.UnknownError;
			StringBuilder sb = new StringBuilder(512);
			if (Is64BitProcess)
			{
				ulong size = (ulong)sb.Capacity + 1;
				res = GetCacheValue_x64(key, sb, ref size);
				if (res == Result.BufferToSmall)
				{
					sb = new StringBuilder((int)size);
					size = (ulong)sb.Capacity + 1;
					res = GetCacheValue_x64(key, sb, ref size);
				}
			}
			else
			{
				uint size = (uint)(sb.Capacity + 1);
				res = GetCacheValue_x86(key, sb, ref size);
				if (res == Result.BufferToSmall)
				{
					sb = new StringBuilder((int)size);
					size = (uint)(sb.Capacity + 1);
					res = GetCacheValue_x86(key, sb, ref size);
				}
			}
			if ( res == Result.Success )
			{
				value = sb.ToString();
			}
			else
			{
				value = "";
			}
			return res;
		}

		public static Result DetectConnection(out bool connected)
		{
			// Starts as false so it has a defined value even if the native side leaves it
			// untouched.
			connected = false;
			if (Is64BitProcess)
			{
				return DetectConnection_x64(ref connected);
			}
			else
			{
				return DetectConnection_x86(ref connected);
			}
		}

		// The following overloads are for keeping activation code out of the SAS lib 
		public static Result StartTrial(string email)
		{
			if (Is64BitProcess)
			{
				return StartTrial_x64(email);
			}
			else
			{
				return StartTrial_x86(email);
			}
		}
		public static Result ActivateAccount(string email, string password)
		{
			if (Is64BitProcess)
			{
				return ActivateAccount_x64(email, password);
			}
			else
			{
				return ActivateAccount_x86(email, password);
			}
		}
		public static Result ActivateSerial(string email, string serial)
		{
			if (Is64BitProcess)
			{
				return ActivateSerial_x64(email, serial);
			}
			else
			{
				return ActivateSerial_x86(email, serial);
			}
		}
		public static Result SaveOfflineAccountActivationFile(string email, string password, string filename)
		{
			if (Is64BitProcess)
			{
				return SaveOfflineAccountActivationFile_x64(email, password, filename);
			}
			else
			{
				return SaveOfflineAccountActivationFile_x86(email, password, filename);
			}
		}
		public static Result SaveOfflineSerialActivationFile(string email, string serial, string filename)
		{
			if (Is64BitProcess)
			{
				return SaveOfflineSerialActivationFile_x64(email, serial, filename);
			}
			else
			{
				return SaveOfflineSerialActivationFile_x86(email, serial, filename);
			}
		}
		public static Result OfflineActivate(string filename)
		{
			if (Is64BitProcess)
			{
				return OfflineActivate_x64(filename);
			}
			else
			{
				return OfflineActivate_x86(filename);
			}
		}
		public static Result AddFileLog(string filename)
		{
			if (Is64BitProcess)
			{
				return AddFileLog_x64(filename);
			}
			else
			{
				return AddFileLog_x86(filename);
			}
		}
		public static Result GetProductDescription(int productId, out string description)
		{
			Result res = Result.UnknownError;
			StringBuilder sb = new StringBuilder(512);
			if (Is64BitProcess)
			{
				ulong size = (ulong)sb.Capacity + 1;
				res = GetProductDescription_x64(productId, sb, ref size);
				if (res == Result.BufferToSmall)
				{
					sb = new StringBuilder((int)size);
					size = (ulong)sb.Capacity + 1;
					res = GetProductDescription_x64(productId, sb, ref size);
				}
			}
			else
			{
				uint size = (uint)(sb.Capacity + 1);
				res = GetProductDescription_x86(productId, sb, ref size);
				if (res == Result.BufferToSmall)
				{
					sb = new StringBuilder((int)size);
					size = (uint)(sb.Capacity + 1);
					res = GetProductDescription_x86(productId, sb, ref size);
				}
			}
			if ( res == Result.Success )
			{
				description = sb.ToString();
			}
			else
			{
				description = "";
			}
			return res;
		}
		public static Result GetFirstProductDescription(out int productId, out string description)
		{
			// Set to zero first because it is passed by ref. The native call replaces it with the
			// id of the first description.
			productId = 0;
			StringBuilder sb = new StringBuilder(512);
			Result res = Result.UnknownError;
			if (Is64BitProcess)
			{
				ulong size = (ulong)sb.Capacity + 1;
				res = GetFirstProductDescription_x64(ref productId, sb, ref size);
				if (res == Result.BufferToSmall)
				{
					sb = new StringBuilder((int)size);
					size = (ulong)sb.Capacity + 1;
					res = GetFirstProductDescription_x64(ref productId, sb, ref size);
				}
			}
			else
			{
				uint size = (uint)(sb.Capacity + 1);
				res = GetFirstProductDescription_x86(ref productId, sb, ref size);
				if (res == Result.BufferToSmall)
				{
					sb = new StringBuilder((int)size);
					size = (uint)(sb.Capacity + 1);
					res = GetFirstProductDescription_x86(ref productId, sb, ref size);
				}
			}
			if ( res == Result.Success )
			{
				description = sb.ToString();
			}
			else
			{
				description = "";
			}
			return res;
		}
		public static Result GetNextProductDescription(out int productId, out string description)
		{
			// Reset to zero before each call, so the id sent to native code does not carry over
			// from the previous step.
			productId = 0;
			StringBuilder sb = new StringBuilder(512);
			Result res = Result.UnknownError;
			if (Is64BitProcess)
			{
				ulong size = (ulong)sb.Capacity + 1;
				res = GetNextProductDescription_x64(ref productId, sb, ref size);
				if (res == Result.BufferToSmall)
				{
					sb = new StringBuilder((int)size);
					size = (ulong)sb.Capacity + 1;
					res = GetNextProductDescription_x64(ref productId, sb, ref size);
				}
			}
			else
			{
				uint size = (uint)(sb.Capacity + 1);
				res = GetNextProductDescription_x86(ref productId, sb, ref size);
				if (res == Result.BufferToSmall)
				{
					sb = new StringBuilder((int)size);
					size = (uint)(sb.Capacity + 1);
					res = GetNextProductDescription_x86(ref productId, sb, ref size);
				}
			}
			if ( res == Result.Success )
			{
				description = sb.ToString();
			}
			else
			{
				description = "";
			}
			return res;
		}
		public static Result GetTimestamp(int productId, TimestampType type, out long time)
		{
			// Stays 0 when the native call returns without a timestamp, for example when it
			// reports NoData.
			time = 0;
			if (Is64BitProcess)
			{
				return GetTimestamp_x64(productId, type, ref time);
			}
			else
			{
				return GetTimestamp_x86(productId, type, ref time);
			}
		}

		/// <summary>
		/// Registers the caller's delegate under a fresh context value, then hands the native
		/// library one shared static delegate. The native side only ever sees that single function
		/// pointer plus the context.
		/// </summary>
		public static Result SetLicenseChangeCallback(Sas.LicenseChangedDelegate callback)
		{
			IntPtr context = IntPtr.Zero;
			// The lock makes taking and advancing the counter and adding the entry one step, so two
			// registrations on different threads never receive the same context value.
			lock (mLicenseChangeCallbackLock)
			{
				context = mNextLicenseChangedKey;
				mNextLicenseChangedKey += 1;
				// The entry is added before the native call so a callback fired during registration
				// can already find its delegate. Add throws if the key is already present.
				mLicenseChangedCallbackDictionary.Add(context, callback);
			}
			if (Is64BitProcess)
			{
				return SetLicenseChangeCallback_x64(mStaticLicenseChangedDelegate, context);
			}
			else
			{
				return SetLicenseChangeCallback_x86(mStaticLicenseChangedDelegate, context);
			}
		}

		public static Result SetStoredTrialEmail(string email)
		{
			if (Is64BitProcess)
			{
				return SetStoredTrialEmail_x64(email);
			}
			else
			{
				return SetStoredTrialEmail_x86(email);
			}
		}

		public static Result DeactivateLocalMachine()
		{
			if (Is64BitProcess)
			{
				return DeactivateLocalMachine_x64();
			}
			else
			{
				return DeactivateLocalMachine_x86();
			}
		}

		public static Result GetTrialRequestToken(out string token)
		{
			Result res = Result.UnknownError;
			StringBuilder sb = new StringBuilder(512);
			if (Is64BitProcess)
			{
				ulong size = (ulong)sb.Capacity + 1;
				res = GetTrialRequestToken_x64(sb, ref size);
				if (res == Result.BufferToSmall)
				{
					sb = new StringBuilder((int)size);
					size = (ulong)sb.Capacity + 1;
					res = GetTrialRequestToken_x64(sb, ref size);
				}
			}
			else
			{
				uint size = (uint)(sb.Capacity + 1);
				res = GetTrialRequestToken_x86(sb, ref size);
				if (res == Result.BufferToSmall)
				{
					sb = new StringBuilder((int)size);
					size = (uint)(sb.Capacity + 1);
					res = GetTrialRequestToken_x86(sb, ref size);
				}
			}
			if ( res == Result.Success )
			{
				token = sb.ToString();
			}
			else
			{
				token = "";
			}
			return res;
		}

		public static Result GetCustomErrorMessage(out string message)
		{
			// Unlike most getters here, the starting result is Success. It is always replaced by
			// the first native call.
			Result res = Result.Success;
			StringBuilder sb = new StringBuilder(512);
			if (Is64BitProcess)
			{
				ulong size = (ulong)sb.Capacity + 1;
				res = GetCustomErrorMessage_x64(sb, ref size);
				if (res == Result.BufferToSmall)
				{
					sb = new StringBuilder((int)size);
					size = (ulong)sb.Capacity + 1;
					res = GetCustomErrorMessage_x64(sb, ref size);
				}
			}
			else
			{
				uint size = (uint)(sb.Capacity + 1);
				res = GetCustomErrorMessage_x86(sb, ref size);
				if (res == Result.BufferToSmall)
				{
					sb = new StringBuilder((int)size);
					size = (uint)(sb.Capacity + 1);
					res = GetCustomErrorMessage_x86(sb, ref size);
				}
			}
			if ( res == Result.Success )
			{
				message = sb.ToString();
			}
			else
			{
				message = "";
			}
			return res;
		}
		/// <summary>
		/// Same two-phase size-then-read sequence as ReadPackageFile, against the localized entry
		/// point.
		/// </summary>
		public unsafe static Result ReadPackageFileLocalized(string fileName, out byte[] data)
		{
			Result res = Result.UnknownError;
			if (Is64BitProcess)
			{
				ulong length = 0;
				res = ReadPackageFileLocalized_x64(fileName, 0, IntPtr.Zero, ref length);
				// Length zero from the sizing call gives an empty array. The pinned pointer for an
				// empty array is null.
				data = new byte[length];
				fixed (byte* p = data)
				{
					res = ReadPackageFileLocalized_x64(fileName, 0, (IntPtr)p, ref length);
				}
			}
			else
			{
				uint length = 0;
				res = ReadPackageFileLocalized_x86(fileName, 0, IntPtr.Zero, ref length);
				data = new byte[length];
				fixed (byte* p = data)
				{
					res = ReadPackageFileLocalized_x86(fileName, 0, (IntPtr)p, ref length);
				}
			}
			return res;
		}
		public static Result ShowUiAsync(string ui)
		{
			if (Is64BitProcess)
			{
				return ShowUiAsync_x64(ui);
			}
			else
			{
				return ShowUiAsync_x86(ui);
			}
		}
		public static Result ValidateLicense()
		{
			if (Is64BitProcess)
			{
				return ValidateLicense_x64();
			}
			else
			{
				return ValidateLicense_x86();
			}
		}

		public static Result ShowHostedUi(string ui, IntPtr owner)
		{
			if (Is64BitProcess)
			{
				return ShowHostedUi_x64(ui, owner);
			}
			else
			{
				return ShowHostedUi_x86(ui, owner);
			}
		}

		public static Result GetAffiliate(out string affiliate)
		{
			Result res = Result.UnknownError;
			StringBuilder sb = new StringBuilder(512);
			if (Is64BitProcess)
			{
				ulong size = (ulong)sb.Capacity + 1;
				res = GetAffiliate_x64(sb, ref size);
				if (res == Result.BufferToSmall)
				{
					sb = new StringBuilder((int)size);
					size = (ulong)sb.Capacity + 1;
					res = GetAffiliate_x64(sb, ref size);
				}
			}
			else
			{
				uint size = (uint)(sb.Capacity + 1);
				res = GetAffiliate_x86(sb, ref size);
				if (res == Result.BufferToSmall)
				{
					sb = new StringBuilder((int)size);
					size = (uint)(sb.Capacity + 1);
					res = GetAffiliate_x86(sb, ref size);
				}
			}
			if ( res == Result.Success )
			{
				affiliate = sb.ToString();
			}
			else
			{
				affiliate = "";
			}
			return res;
		}

		public static Result GetSASVersion(out string version)
		{
			Result res = Result.UnknownError;
			StringBuilder sb = new StringBuilder(512);
			if (Is64BitProcess)
			{
				ulong size = (ulong)sb.Capacity + 1;
				res = GetSASVersion_x64(sb, ref size);
				if (res == Result.BufferToSmall)
				{
					sb = new StringBuilder((int)size);
					size = (ulong)sb.Capacity + 1;
					res = GetSASVersion_x64(sb, ref size);
				}
			}
			else
			{
				uint size = (uint)(sb.Capacity + 1);
				res = GetSASVersion_x86(sb, ref size);
				if (res == Result.BufferToSmall)
				{
					sb = new StringBuilder((int)size);
					size = (uint)(sb.Capacity + 1);
					res = GetSASVersion_x86(sb, ref size);
				}
			}
			if ( res == Result.Success )
			{
				version = sb.ToString();
			}
			else
			{
				version = "";
			}
			return res;
		}

		public static Result DeactivateRegistration(string email, string serial, string password)
		{
			if (Is64BitProcess)
			{
				return DeactivateRegistration_x64(email, serial, password);
			}
			else
			{
				return DeactivateRegistration_x86(email, serial, password);
			}
		}

		/// <summary>
		/// Same scheme as SetLicenseChangeCallback: a fresh context value maps to the caller's
		/// delegate, and a static per-bitness delegate is what crosses into native code.
		/// </summary>
		public static Result DownloadUpdate(Sas.DownloadUpdateDelegate callback)
		{
			IntPtr context = IntPtr.Zero;
			lock(mDownloadUpdateCallbackLock)
			{
				context = mNextDownloadUpdateKey;
				mNextDownloadUpdateKey += 1;
				// Added before the download starts so the first progress report can be routed.
				mDownloadUpdateCallbackDictionary.Add(context, callback);
			}
			if (Is64BitProcess)
			{
				// The x64 entry point takes the delegate with ulong counts and the x86 one takes
				// uint, matching each library's pointer-sized byte counts.
				return DownloadUpdate_x64(mStaticDownloadUpdateDelegate_x64, context);
			}
			else
			{
				return DownloadUpdate_x86(mStaticDownloadUpdateDelegate_x86, context);
			}
		}

		public static Result InstallUpdate()
		{
			if (Is64BitProcess)
			{
				return InstallUpdate_x64();
			}
			else
			{
				return InstallUpdate_x86();
			}
		}

		public static Result ManualUpdateCheck(IntPtr owner)
		{
			if (Is64BitProcess)
			{
				return ManualUpdateCheck_x64(owner);
			}
			else
			{
				return ManualUpdateCheck_x86(owner);
			}
		}

		public static Result GetSurveyUrl(out string url)
		{
			// Starts as Success, like GetCustomErrorMessage. The first native call always replaces
			// it.
			Result res = Result.Success;
			StringBuilder sb = new StringBuilder(512);
			if (Is64BitProcess)
			{
				ulong size = (ulong)sb.Capacity + 1;
				res = GetSurveyUrl_x64(sb, ref size);
				if (res == Result.BufferToSmall)
				{
					sb = new StringBuilder((int)size);
					size = (ulong)sb.Capacity + 1;
					res = GetSurveyUrl_x64(sb, ref size);
				}
			}
			else
			{
				uint size = (uint)(sb.Capacity + 1);
				res = GetSurveyUrl_x86(sb, ref size);
				if (res == Result.BufferToSmall)
				{
					sb = new StringBuilder((int)size);
					size = (uint)(sb.Capacity + 1);
					res = GetSurveyUrl_x86(sb, ref size);
				}
			}
			if ( res == Result.Success )
			{
				url = sb.ToString();
			}
			else
			{
				url = "";
			}
			return res;
		}
		public static Result GetSignatureLocation(out string path)
		{
			Result res = Result.UnknownError;
			StringBuilder sb = new StringBuilder(512);
			if (Is64BitProcess)
			{
				ulong size = (ulong)sb.Capacity + 1;
				res = GetSignatureLocation_x64(sb, ref size);
				if (res == Result.BufferToSmall)
				{
					sb = new StringBuilder((int)size);
					size = (ulong)sb.Capacity + 1;
					res = GetSignatureLocation_x64(sb, ref size);
				}
			}
			else
			{
				uint size = (uint)(sb.Capacity + 1);
				res = GetSignatureLocation_x86(sb, ref size);
				if (res == Result.BufferToSmall)
				{
					sb = new StringBuilder((int)size);
					size = (uint)(sb.Capacity + 1);
					res = GetSignatureLocation_x86(sb, ref size);
				}
			}
			if ( res == Result.Success )
			{
				path = sb.ToString();
			}
			else
			{
				path = "";
			}
			return res;
		}

		public static Result GetAccountUserName(out string userName)
		{
			Result res = Result.UnknownError;
			StringBuilder sb = new StringBuilder(512);
			if (Is64BitProcess)
			{
				ulong size = (ulong)sb.Capacity + 1;
				res = GetAccountUserName_x64(sb, ref size);
				if (res == Result.BufferToSmall)
				{
					sb = new StringBuilder((int)size);
					size = (ulong)sb.Capacity + 1;
					res = GetAccountUserName_x64(sb, ref size);
				}
			}
			else
			{
				uint size = (uint)(sb.Capacity + 1);
				res = GetAccountUserName_x86(sb, ref size);
				if (res == Result.BufferToSmall)
				{
					sb = new StringBuilder((int)size);
					size = (uint)(sb.Capacity + 1);
					res = GetAccountUserName_x86(sb, ref size);
				}
			}
			if ( res == Result.Success )
			{
				userName = sb.ToString();
			}
			else
			{
				userName = "";
			}
			return res;
		}

		public static Result SetAccountUserName(string userName)
		{
			if (Is64BitProcess)
			{
				return SetAccountUserName_x64(userName);
			}
			else
			{
				return SetAccountUserName_x86(userName);
			}
		}

		public static Result GetActivationType(out string activationType)
		{
			Result res = Result.UnknownError;
			StringBuilder sb = new StringBuilder(512);
			if (Is64BitProcess)
			{
				ulong size = (ulong)sb.Capacity + 1;
				res = GetActivationType_x64(sb, ref size);
				if (res == Result.BufferToSmall)
				{
					sb = new StringBuilder((int)size);
					size = (ulong)sb.Capacity + 1;
					res = GetActivationType_x64(sb, ref size);
				}
			}
			else
			{
				uint size = (uint)(sb.Capacity + 1);
				res = GetActivationType_x86(sb, ref size);
				if (res == Result.BufferToSmall)
				{
					sb = new StringBuilder((int)size);
					size = (uint)(sb.Capacity + 1);
					res = GetActivationType_x86(sb, ref size);
				}
			}
			if ( res == Result.Success )
			{
				activationType = sb.ToString();
			}
			else
			{
				activationType = "";
			}
			return res;
		}

		/// <summary>
		/// Both out values start at defaults because they go to native code by ref. They keep those
		/// defaults if the call does not set them.
		/// </summary>
		public static Result GetActivationInfo(out int activationId, out bool autoRenew)
		{
			autoRenew = false;
			activationId = 0;
			if (Is64BitProcess)
			{
				return GetActivationInfo_x64(ref activationId, ref autoRenew);
			}
			else
			{
				return GetActivationInfo_x86(ref activationId, ref autoRenew);
			}
		}
	}
}
