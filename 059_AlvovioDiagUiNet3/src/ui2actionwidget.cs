/*
 * Widget of scan action buttons: health check, preinstall check, collect-for-support, plus threat
 * and VIP actions. On the first Loaded of any instance, it may auto-click one action, chosen by
 * the reboot state and the command line options. ActionClicked disables every button while an
 * action runs. ActionDone enables them again and refreshes the shared scan status, unless a reboot
 * is under way.
 */
using System;

using Alvovio.Diag;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Ui;
using Alvovio.Diag.Ui.Net3;
using Alvovio.Help;
using System.Windows.Controls;

namespace Alvovio.Diag.Ui.Net3 {
   public class Ui2ActionWidget : Ui2WidgetVM {

      ScanActionVM for_support;
      ScanActionVM health_check;
      ScanActionVM preinstall_check;

      public ScanStatusUi2VM ScanStatusUi2VM { get; private set; }

      /// <summary>
      /// Combines the brands of the plugins for every installed product. If any product has no
      /// plugin under its ShortName, Both is returned at once. For example, two products whose
      /// plugins are both Consumer give Consumer. An empty product list gives None.
      /// </summary>
      private ProductBrand InstalledBrands() {
         ProductBrand brands = ProductBrand.None;
         IProductPlugin plugin;
         foreach (Product product in AppUi.Current.InstalledProductList) {
            if (App.Current.ProductPlugins.TryGetValue(product.ShortName, out plugin)) {
               brands |= plugin.Brand;
            }
            else {
               brands = ProductBrand.Both;
               break;
            }
         }
         return brands;
      }

      public Ui2ActionWidget(ScanStatusUi2VM scanStatusUi2VM)
         : base("Scans_LT") {

         this.ScanStatusUi2VM = scanStatusUi2VM;
         // The computed brand is set only on the health check action; the other actions are left
         // with their own defaults.
         ProductBrand brand = InstalledBrands();

         health_check = new ScanActionVM(this,
                                                                    ScanOptions2.Mode.HealthCheck,
                                                                    "CheckForIssues_LT",
                                                                    "HealthCheckDescription_LT") {
            Brand = brand,
            TutorialToolTip = "HealthCheckVideoTutorial_LT",
            TutorialCEDID = "brilero.video.reports"
         };
         // The order of adding sets the button order: health check, preinstall, support, threat,
         // VIP.
         base.Col.Add(health_check.View);

         preinstall_check = new ScanActionVM(this,
                                                                    ScanOptions2.Mode.Preinstall,
                                                                    "CheckPreinstall_LT",
                                                                    "PreinstallCheckDescription_LT");

         for_support = new ScanActionVM(this,
                                                                    ScanOptions2.Mode.DataCollection,
                                                                    "CollectForSupport_LT",
                                                                    "CollectForSupportDesc_LT") {
            TutorialToolTip = "ForSupportVideoTutorial_LT",
            TutorialCEDID = "brilero.video.collectdata"
         };

         base.Col.Add(preinstall_check.View);
         base.Col.Add(for_support.View);
         base.Col.Add(new ThreatAction(this).View);
         base.Col.Add(new VipAction(this).View);
         // The auto-click decision is put off until the view has loaded, not made in the
         // constructor.
         base.Loaded += new ViewModelEventHandler(Ui2ActionWidget_Loaded);

      }

      /// <summary>
      /// Stops at the first option that is present; if no options are given, it returns false.
      /// </summary>
      private bool IsAnyCmdLineOption(params CmdLineOption[] opts) {
         foreach (CmdLineOption opt in opts) {
            if (App.Current.CmdLine.IsCmdLineOption(opt)) { return true; }
         }
         return false;
      }

      /// <summary>
      /// Static, so it is shared by every instance: the auto-click runs at most once in the app
      /// domain, even when the widget is rebuilt.
      /// </summary>
      static private bool AutoClicked = false;

      /// <summary>
      /// Order of precedence: the BetweenHealthChecks reboot state runs collect-for-support, and
      /// AfterSafeModeFail goes to the Products page. Command line options are looked at only when
      /// the reboot state is Off.
      /// </summary>
      void Ui2ActionWidget_Loaded(object sender, object eventArgs) {
         if (AutoClicked == false) {
            AutoClicked = true;

            if (AppUi.Current.RebootState == AppUi.RebootType.BetweenHealthChecks) {
               ActionClicked();
               for_support.WasClicked();
               return;
            }

            if (AppUi.Current.RebootState == AppUi.RebootType.AfterSafeModeFail) {
               AppUi.Current.Navigate(AppUi.Button.Products.ToString(), null);
               return;
            }

            // The help options are checked first, so they suppress any auto-action. For example,
            // clhelp given together with clscan does nothing.
            if (AppUi.Current.RebootState == AppUi.RebootType.Off) {
               if (IsAnyCmdLineOption(
                                                CmdLineOption.clhelp,
                                                CmdLineOption.clcmdlineasm,
                                                CmdLineOption.cllocalhelp)) {
                  return;
               }

               if (IsAnyCmdLineOption(
                                                CmdLineOption.clcollect4support,
                                                CmdLineOption.clohdataonly,
                                                CmdLineOption.clcleanhistused)) {
                  // Buttons are disabled before the action starts, so it cannot be clicked a
                  // second time while it runs.
                  ActionClicked();
                  for_support.WasClicked();
                  return;
               }

               if (health_check != null &&
                                                IsAnyCmdLineOption(
                                                   CmdLineOption.clscan,
                                                   CmdLineOption.clsilentscan)) {
                  ActionClicked();
                  health_check.WasClicked();
                  return;
               }

               if (IsAnyCmdLineOption(CmdLineOption.clpreinstall)) {
                  ActionClicked();
                  preinstall_check.WasClicked();
                  return;
               }
            }
         }
      }

      /// <summary>
      /// Called before an action runs; every button in Col is disabled.
      /// </summary>
      internal void ActionClicked() {
         SetIsEnabled(false);
      }

      /// <summary>
      /// While a reboot is in progress, the buttons stay disabled and the status is not refreshed.
      /// </summary>
      internal void ActionDone() {
         if (!SdRebooter.IsRebooting) {
            SetIsEnabled(true);
            ScanStatusUi2VM.Update();
         }

      }

      private void SetIsEnabled(Boolean isEnabled) {
         // Each element of Col is cast to UiActionButton by the foreach, so every view added to
         // Col must be one.
         foreach (UiActionButton button in Col) {
            button.ViewModel.IsEnabled = isEnabled;
         }
      }
   }
}
