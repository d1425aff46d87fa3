/*
 * Bootstraps the WPF application through Caliburn.Micro. The constructor starts the framework,
 * lowers the default animation frame rate and registers per-type-pair AutoMapper callbacks that
 * leave chosen members unmapped. Startup and exit hand off to Program, and exit then ends the
 * process. Unhandled dispatcher exceptions are logged, marked handled and shown in the active or
 * main window's error dialog, or in a message box followed by shutdown. Configure wraps Caliburn's
 * trigger parser so action messages can bind a single key or a key gesture.
 */
using AutoMapper;
using Caliburn.Micro;
using iSiMAN5.Data;
using iSiMAN5.Data.Models;
using iSiMAN5.ViewModels.InventoryItem;
using iSiMAN5.ViewModels.Level;
using log4net;
using Microsoft.Xaml.Behaviors;
using MahApps.Metro.Controls.Dialogs;
using CalroNia.Wpf.Extensions;
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace iSiMAN5.App
{
    class AppBootstrapper : global::Caliburn.Micro.BootstrapperBase
    {
        readonly log4net.ILog _log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Passing true ties the bootstrapper to the running Application, so its startup, exit and
        /// unhandled-exception events reach the overrides below.
        /// </summary>
        public AppBootstrapper()
            : base(true)
        {
            Initialize();

            // Every Timeline that sets no DesiredFrameRate of its own now renders at 40 frames per
            // second instead of the WPF default, which cuts animation rendering work.
            System.Windows.Media.Animation.Timeline.DesiredFrameRateProperty.OverrideMetadata(typeof(System.Windows.Media.Animation.Timeline), new System.Windows.FrameworkPropertyMetadata { DefaultValue = 40 });

            // Each entry keys a source and destination type pair to a callback run on that pair's
            // mapping expression. Ignore keeps AutoMapper from assigning the named destination
            // member, so a Level filled from this view model keeps its own ParentLevel.
            CalroNia.Wpf.Extensions.ObjectExtensions.AutomapperMappingConfigs.Add(
                new Tuple<Type,Type>(typeof(LevelEditGeneralViewModel), typeof(Level)), x => {
                    x.ForMember(nameof(Level.ParentLevel)
                        , y => y.Ignore()
                    );
                }
            );

            // The two directions are separate maps, so Attachment is ignored in both of them.
            CalroNia.Wpf.Extensions.ObjectExtensions.AutomapperMappingConfigs.Add(
                new Tuple<Type, Type>(typeof(iSiMAN5.Data.Models.TreePathogen), typeof(iSiMAN5.App.Model.Dto.TreePathogenDto)),
                x => {
                    x.ForMember(nameof(iSiMAN5.App.Model.Dto.TreePathogenDto.Attachment), y => y.Ignore());
                });
            CalroNia.Wpf.Extensions.ObjectExtensions.AutomapperMappingConfigs.Add(
                new Tuple<Type, Type>(typeof(iSiMAN5.App.Model.Dto.TreePathogenDto), typeof(iSiMAN5.Data.Models.TreePathogen)),
                x => {
                    x.ForMember(nameof(iSiMAN5.App.Model.Dto.TreePathogenDto.Attachment), y => y.Ignore());
                });
            // Each source kind gets its own map to the table row type, so Project is ignored once
            // per kind: InventoryItem, Tree, TreeGroup, Shrub and ShrubGroup.
            CalroNia.Wpf.Extensions.ObjectExtensions.AutomapperMappingConfigs.Add(
                new Tuple<Type, Type>(typeof(iSiMAN5.Data.Models.InventoryItem), typeof(iSiMAN5.App.Model.Dto.TableView.InventoryItemTableDto)),
                x => {
                    x.ForMember(nameof(iSiMAN5.App.Model.Dto.TableView.InventoryItemTableDto.Project), y => y.Ignore());
                });
            CalroNia.Wpf.Extensions.ObjectExtensions.AutomapperMappingConfigs.Add(
                new Tuple<Type, Type>(typeof(iSiMAN5.Data.Models.Tree), typeof(iSiMAN5.App.Model.Dto.TableView.InventoryItemTableDto)),
                x => {
                    x.ForMember(nameof(iSiMAN5.App.Model.Dto.TableView.InventoryItemTableDto.Project), y => y.Ignore());
                });
            CalroNia.Wpf.Extensions.ObjectExtensions.AutomapperMappingConfigs.Add(
                new Tuple<Type, Type>(typeof(iSiMAN5.Data.Models.TreeGroup), typeof(iSiMAN5.App.Model.Dto.TableView.InventoryItemTableDto)),
                x => {
                    x.ForMember(nameof(iSiMAN5.App.Model.Dto.TableView.InventoryItemTableDto.Project), y => y.Ignore());
                });
            CalroNia.Wpf.Extensions.ObjectExtensions.AutomapperMappingConfigs.Add(
                new Tuple<Type, Type>(typeof(iSiMAN5.Data.Models.Shrub), typeof(iSiMAN5.App.Model.Dto.TableView.InventoryItemTableDto)),
                x => {
                    x.ForMember(nameof(iSiMAN5.App.Model.Dto.TableView.InventoryItemTableDto.Project), y => y.Ignore());
                });
            CalroNia.Wpf.Extensions.ObjectExtensions.AutomapperMappingConfigs.Add(
                new Tuple<Type, Type>(typeof(iSiMAN5.Data.Models.ShrubGroup), typeof(iSiMAN5.App.Model.Dto.TableView.InventoryItemTableDto)),
                x => {
                    x.ForMember(nameof(iSiMAN5.App.Model.Dto.TableView.InventoryItemTableDto.Project), y => y.Ignore());
                });
            // Copying a Filter into the edit view model leaves the view model's existing
            // QueryFilter untouched.
            CalroNia.Wpf.Extensions.ObjectExtensions.AutomapperMappingConfigs.Add(
                new Tuple<Type, Type>(typeof(iSiMAN5.App.Model.Filter), typeof(iSiMAN5.ViewModels.InventoryItem.FilterEditViewModel)),
                x => {
                    x.ForMember(nameof(FilterEditViewModel.QueryFilter), y => y.Ignore());
                });
        }

        protected override void OnStartup(object sender, StartupEventArgs e)
        {
            base.OnStartup(sender, e);

            iSiMAN5.App.Program.Start();
        }

        protected override void OnExit(object sender, EventArgs e)
        {
            base.OnExit(sender, e);

            iSiMAN5.App.Program.End();

            // Forces the process to end with code 0 after Program.End, even if foreground threads
            // are still running.
            Environment.Exit(0);
        }

        /// <summary>
        /// The handler is async void, so WPF reads e.Handled when the handler reaches the first
        /// await. That is why Handled is set before the dialog is awaited.
        /// </summary>
        protected override async void OnUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            try
            {
                _log.Fatal("Unhandled exception", e.Exception);
                e.Handled = true;

                var msg = e.Exception.GetAllMessages();

                // Prefers the active window's view model so the error shows where the user is
                // working, then falls back to the main window.
                var vm = Program.GetActiveWindow() ?? Program.MainWindowViewModel;

                if (vm != null)
                {
                    await vm.ShowErrorDialog(msg);
                }
                else
                {
                    _log.Fatal("Could not display dialog. Shutting down.", e.Exception);
                    MessageBox.Show(msg, "Unhandled exception");
                    Application.Shutdown();
                }
            }
            catch (Exception ex)
            {
                _log.Fatal("Unhandled exception", ex);
            }
        }

        protected override void Configure()
        {
            // The original parser is kept so that any text not handled below is passed on to it
            // unchanged.
            var oldcreateTriggerFunction = Parser.CreateTrigger;

            Parser.CreateTrigger = (d, t) =>
            {
                if (t == null)
                    return oldcreateTriggerFunction(d, null);

                // The text "[Key F5]" loses its brackets and is split on whitespace into "Key" and
                // "F5". The text "[Gesture Ctrl+S]" becomes "Gesture" and "Ctrl+S". Empty or
                // whitespace-only text leaves no element, so indexing it throws.
                var triggerDetail = t.Replace("[", string.Empty).Replace("]", string.Empty).Split(new char[0], StringSplitOptions.RemoveEmptyEntries);

                switch (triggerDetail[0])
                {
                    case "Key":
                        // The key name is parsed case-insensitively, so "f5" works, but an unknown
                        // name throws.
                        var key = (Key)Enum.Parse(typeof(Key), triggerDetail[1], true);
                        return new iSiMAN5.App.Caliburn.Input.KeyTrigger { Key = key };
                    case "Gesture":
                        var kc = new iSiMAN5.App.Caliburn.Input.MultiKeyGestureConverter();
                        var kb = (iSiMAN5.App.Caliburn.Input.MultiKeyGesture)kc.ConvertFrom(triggerDetail[1]);
                        // Only the first sequence's modifiers and first key are used, so a
                        // multi-step gesture fires on its first chord alone.
                        return new iSiMAN5.App.Caliburn.Input.KeyTrigger { Modifiers = kb.KeySequences[0].Modifiers, Key = kb.KeySequences[0].Keys[0] };
                    default:
                        return oldcreateTriggerFunction(d, t);
                }
            };

        }
    }
}
