/*
 * Shared application object for the Android process: its properties carry storage, device, audio,
 * settings, game and purchase objects for the rest of the app.
 */
using System;

using Android.App;
using Android.Runtime;

using EvsaVex.Core.Model;

namespace Draravik.AndroidApp.Shared
{
   [Application]
   public class Global : Application
   {
      /// <summary>
      /// Assigned elsewhere in the assembly; null until then.
      /// </summary>
      public DeviceStorageAndroid Storage { get; internal set; }
      public DeviceHelperAndroid Helper { get; internal set; }
      public AudioManagerAndroid Audio { get; internal set; }

      public Game CurrentGame { get; internal set; }
      public UserSettingsAndroid UserSettings { get; internal set; }

      public InAppPurchaseManager InAppPurchaseManager { get; private set; }

      public bool MainScreenVisible { get; set; }
      public bool GameScreenVisible { get; set; }

      public Global(IntPtr handle, JniHandleOwnership transfer)
        : base(handle, transfer)
      {
      }

      public override void OnCreate()
      {
         base.OnCreate();
         // Created after base.OnCreate and given this instance; null before OnCreate runs.
         this.InAppPurchaseManager = new InAppPurchaseManager(this);
      }
   }
}
