/*
 * A freezable ICommand that hands CanExecute and Execute to whatever command sits in its Command
 * dependency property. This lets a command be declared as a resource and bound. When Command
 * changes, OnCommandChanged moves one stored forwarding delegate from the old command's
 * CanExecuteChanged to the new one. That forwarder raises whatever handlers are in dg at the
 * moment, so subscribers of this object hear the current target without subscribing again.
 * Handlers join and leave dg through a compare-and-swap loop instead of a lock.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace Alvovio.Diag.Ui.Net3
{
	public class CommandReference : Freezable, ICommand
	{
		private EventHandler dg;
		/// <summary>
		/// Created once in the constructor and reused, so the -= on the old command removes the
		/// very delegate instance that += added to it.
		/// </summary>
		private readonly EventHandler targetCanExecuteChanged;
		public CommandReference() { targetCanExecuteChanged = OnTargetCanExecuteChanged; }

		private void OnTargetCanExecuteChanged(object sender, EventArgs e)
		{
			// Copied to a local so a concurrent remove cannot clear dg between the null check and
			// the call.
			EventHandler handler = this.dg;
			if (handler != null)
			{
				handler(sender, e);
			}
		}
		/// <summary>
		/// Both bindings and direct sets go through OnCommandChanged, which keeps the forwarder
		/// attached to the current target only.
		/// </summary>
		public static readonly DependencyProperty CommandProperty =
				 DependencyProperty.Register("Command", typeof(ICommand), typeof(CommandReference),
						 new PropertyMetadata(new PropertyChangedCallback(OnCommandChanged)));
		public ICommand Command
		{
			get { return (ICommand)GetValue(CommandProperty); }
			set { SetValue(CommandProperty, value); }
		}

		public bool CanExecute(object parameter)
		{
			// Returns false while no command is set.
			return (null != Command && Command.CanExecute(parameter));
		}

		public event EventHandler CanExecuteChanged
		{
			add
			{
				EventHandler expected;
				EventHandler comparand = this.dg;
				do
				{
					expected = comparand;
					// Combine builds a new delegate. CompareExchange stores it only if dg still
					// equals the snapshot, and otherwise returns the newer value so the loop
					// combines again. Example: two threads add at once; one wins, and the other
					// sees comparand != expected and retries on top of the winner's list.
					EventHandler updated = (EventHandler)Delegate.Combine(expected, value);
					comparand = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.dg, updated, expected);
				}
				while (comparand != expected);
			}
			remove
			{
				EventHandler expected;
				EventHandler comparand = this.dg;
				do
				{
					expected = comparand;
					// Same retry scheme as add, with Remove in place of Combine.
					EventHandler updated = (EventHandler)Delegate.Remove(expected, value);
					comparand = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.dg, updated, expected);
				}
				while (comparand != expected);
			}
		}

		public void Execute(object parameter)
		{
			Command.Execute(parameter);
		}

		private static void OnCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var commandReference = d as CommandReference;
			var oldCommand = e.OldValue as ICommand;
			var newCommand = e.NewValue as ICommand;
			if (oldCommand != null)
			{
				// Hooks the target's CanExecuteChanged to a stable forwarder that raises dg's
				// handlers at the time the event fires.
				oldCommand.CanExecuteChanged -= commandReference.targetCanExecuteChanged;
			}
			if (newCommand != null)
			{
				newCommand.CanExecuteChanged += commandReference.targetCanExecuteChanged;
			}
		}

		/// <summary>
		/// Freezable needs this factory; it returns a fresh instance with its own forwarder and an
		/// empty dg.
		/// </summary>
		protected override System.Windows.Freezable CreateInstanceCore()
		{
			return new CommandReference();
		}
	}
}
