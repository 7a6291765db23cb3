/*
 * Holds methods that touch properties, events and constructors of Android widgets and MvvmCross
 * types, so the Xamarin linker sees them referenced and keeps them in the trimmed build even
 * though bindings reach those members through reflection. A member is kept because it appears in
 * code here, whether or not any of these methods runs.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows.Input;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using MvvmCross.Binding.BindingContext;
using MvvmCross.IoC;
using MvvmCross.Navigation;
using MvvmCross.Navigation.EventArguments;
using MvvmCross.ViewModels;

namespace SkillReporter.App.Droid
{
	/// <summary>
	/// Preserve with AllMembers keeps these methods from being stripped, which in turn keeps
	/// everything they reference.
	/// </summary>
	[Android.Runtime.Preserve(AllMembers = true)]
	public class LinkerPleaseInclude
	{
		public void Include(Button button)
		{
			// Reading and writing Text in one expression references both the getter and the
			// setter, and the Click subscription keeps the event.
			button.Click += (s, e) => button.Text = button.Text + "";
		}

		public void Include(CheckBox checkBox)
		{
			checkBox.CheckedChange += (sender, args) => checkBox.Checked = !checkBox.Checked;
		}

		public void Include(Switch @switch)
		{
			@switch.CheckedChange += (sender, args) => @switch.Checked = !@switch.Checked;
		}

		public void Include(View view)
		{
			view.Click += (s, e) => view.ContentDescription = view.ContentDescription + "";
		}

		public void Include(TextView text)
		{
            text.AfterTextChanged += (sender, args) => text.Text = "" + text.Text;
			text.Hint = "" + text.Hint;
		}

		public void Include(CheckedTextView text)
		{
			text.AfterTextChanged += (sender, args) => text.Text = "" + text.Text;
			text.Hint = "" + text.Hint;
		}

		public void Include(CompoundButton cb)
		{
			cb.CheckedChange += (sender, args) => cb.Checked = !cb.Checked;
		}

		public void Include(SeekBar sb)
		{
			sb.ProgressChanged += (sender, args) => sb.Progress += 1;
		}

		public void Include(RadioGroup radioGroup)
		{
			radioGroup.CheckedChange += (sender, args) => radioGroup.Check(args.CheckedId);
		}

		public void Include(RadioButton radioButton)
		{
			radioButton.CheckedChange += (sender, args) => radioButton.Checked = args.IsChecked;
		}

		public void Include(RatingBar ratingBar)
		{
			ratingBar.RatingBarChange += (sender, args) => ratingBar.Rating += 0;
		}

		public void Include(Activity act)
		{
			act.Title = act.Title + "";
		}

		public void Include(INotifyCollectionChanged changed)
		{
			changed.CollectionChanged += (s, e) => { var test = $"{e.Action}{e.NewItems}{e.NewStartingIndex}{e.OldItems}{e.OldStartingIndex}"; };
		}

		public void Include(ICommand command)
		{
			command.CanExecuteChanged += (s, e) => { if (command.CanExecute(null)) command.Execute(null); };
		}

		public void Include(MvxPropertyInjector injector)
		{
			// Assigning to the parameter keeps the parameterless constructor referenced; the value
			// is not used afterwards.
			injector = new MvxPropertyInjector();
		}

		public void Include(INotifyPropertyChanged changed)
		{
			changed.PropertyChanged += (sender, e) => { var test = e.PropertyName; };
		}

		public void Include(MvxTaskBasedBindingContext context)
		{
			context.Dispose();
			// Covers both Dispose and the parameterless constructor of the binding context.
			var context1 = new MvxTaskBasedBindingContext();
			context1.Dispose();
		}

		public void Include(MvxNavigationService service, IMvxViewModelLoader loader)
		{
			// References this two-argument constructor, with null filling the first parameter.
			service = new MvxNavigationService(null, loader);
		}

		public void Include(ConsoleColor color)
		{
			Console.Write("");
            Console.WriteLine("");
			// References the Console write methods and both ForegroundColor accessors, along with
			// several enum values.
			color = Console.ForegroundColor;

			Console.ForegroundColor = ConsoleColor.Red;
			Console.ForegroundColor = ConsoleColor.Yellow;
			Console.ForegroundColor = ConsoleColor.Magenta;
			Console.ForegroundColor = ConsoleColor.White;
			Console.ForegroundColor = ConsoleColor.Gray;
			Console.ForegroundColor = ConsoleColor.DarkGray;
		}
	}
}
