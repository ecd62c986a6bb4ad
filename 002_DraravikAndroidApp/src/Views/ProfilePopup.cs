/*
 * Fills a profile popup with the current player's header, six stat bars and their labels, reading
 * every value from Global.CurrentGame.GetPlayer(). Each stat gets a bar scaled by SetProgress and
 * a label whose ContentDescription reads the current and maximum values aloud. The experience row
 * also shows a help button that opens a training popup, but only when level-up points are
 * available.
 */
using System;
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using EvsaVex.Core.Model;
using Draravik.AndroidApp.Shared;

namespace Draravik.AndroidApp.Views
{
	public class ProfilePopup : PopupBase
	{
		public ProfilePopup(Context context, View parentView) : base(context, parentView, Resource.Layout.popup_profile, 0, 0)
		{
			var headerText = ContentView.FindViewById<AppCompatTextView>(Resource.Id.profilePopupHeader);
			headerText.Text = Lang.ProfileHeader;
			
			// Life
			var healthBar = ContentView.FindViewById<ProgressBar>(Resource.Id.healthBar);
			SetProgress(healthBar, Global.CurrentGame.GetPlayer().Life);
			var healthText = ContentView.FindViewById<AppCompatTextView>(Resource.Id.healthText);
			healthText.Text = Lang.Life;
			// Screen readers hear the label, the current value, the localized "out of" text and
			// the maximum, for example "Life 40 out of 100".
			healthText.ContentDescription = healthText.Text + " " + Global.CurrentGame.GetPlayer().Life.Current + " " + Lang.AccessibilityOutOf + " " + Global.CurrentGame.GetPlayer().Life.CurrentMax;

			// Stamina
			var staminaBar = ContentView.FindViewById<ProgressBar>(Resource.Id.staminaBar);
			SetProgress(staminaBar, Global.CurrentGame.GetPlayer().Stamina);
			var staminaText = ContentView.FindViewById<AppCompatTextView>(Resource.Id.staminaText);
			staminaText.Text = Lang.Stamina;
			staminaText.ContentDescription = staminaText.Text + " " + Global.CurrentGame.GetPlayer().Stamina.Current + " " + Lang.AccessibilityOutOf + " " + Global.CurrentGame.GetPlayer().Stamina.CurrentMax;

			// Exp
			var expBar = ContentView.FindViewById<ProgressBar>(Resource.Id.expBar);
			SetProgress(expBar, Global.CurrentGame.GetPlayer().Experience);
			var expNextLevelPoints = Global.CurrentGame.GetPlayer().Experience.LevelUp;
			var expText = ContentView.FindViewById<AppCompatTextView>(Resource.Id.expText);
			// When LevelUp is positive, the points are added to the label as "(+N)" and the help
			// button is shown and wired to open the training popup. Otherwise the button is made
			// Invisible, so it still takes up its space in the layout.
			if (expNextLevelPoints > 0)
			{
				expText.Text = Lang.Experience + $" (+{expNextLevelPoints})";
				var helpImage = ContentView.FindViewById<ImageButton>(Resource.Id.expHelpButton);
				helpImage.Visibility = ViewStates.Visible;
				helpImage.Click += ExpHelpButton_Click;
			}
			else
			{
				expText.Text = Lang.Experience;
				ContentView.FindViewById<ImageButton>(Resource.Id.expHelpButton).Visibility = ViewStates.Invisible;
			}
			// Uses expText.Text as set above, so the spoken description includes the "(+N)" suffix
			// when it is present.
			expText.ContentDescription = expText.Text + " " + Global.CurrentGame.GetPlayer().Experience.Current + " " + Lang.AccessibilityOutOf + " " + Global.CurrentGame.GetPlayer().Experience.CurrentMax;

			// Strength
			var strengthBar = ContentView.FindViewById<ProgressBar>(Resource.Id.strengthBar);
			SetProgress(strengthBar, Global.CurrentGame.GetPlayer().Strength);
			var strengthText = ContentView.FindViewById<AppCompatTextView>(Resource.Id.strengthText);
			strengthText.Text = Lang.Strength;
			strengthText.ContentDescription = strengthText.Text + " " +Global.CurrentGame.GetPlayer().Strength.Current + " " + Lang.AccessibilityOutOf + " " + Global.CurrentGame.GetPlayer().Strength.CurrentMax;

			// Dexterity
			var agilityBar = ContentView.FindViewById<ProgressBar>(Resource.Id.agilityBar);
			SetProgress(agilityBar, Global.CurrentGame.GetPlayer().Dexterity);
			var agilityText = ContentView.FindViewById<AppCompatTextView>(Resource.Id.agilityText);
			agilityText.Text = Lang.Agility;
			agilityText.ContentDescription = agilityText.Text + " " + Global.CurrentGame.GetPlayer().Dexterity.Current + " " + Lang.AccessibilityOutOf + " " + Global.CurrentGame.GetPlayer().Dexterity.CurrentMax;

			// Armour
			var armourBar = ContentView.FindViewById<ProgressBar>(Resource.Id.armourBar);
			SetProgress(armourBar, Global.CurrentGame.GetPlayer().Armour);
			var armourText = ContentView.FindViewById<AppCompatTextView>(Resource.Id.armourText);
			armourText.Text = Lang.Armour;
			armourText.ContentDescription = armourText.Text + " " + Global.CurrentGame.GetPlayer().Armour.Current + " " + Lang.AccessibilityOutOf + " " + Global.CurrentGame.GetPlayer().Armour.CurrentMax;

			// Magic
			var magicBar = ContentView.FindViewById<ProgressBar>(Resource.Id.magicBar);
			SetProgress(magicBar, Global.CurrentGame.GetPlayer().Magic);
			var magicText = ContentView.FindViewById<AppCompatTextView>(Resource.Id.magicText);
			magicText.Text = Lang.Magic;
			magicText.ContentDescription = magicText.Text + " " + Global.CurrentGame.GetPlayer().Magic.Current + " " + Lang.AccessibilityOutOf + " " + Global.CurrentGame.GetPlayer().Magic.CurrentMax;
		}

		void ExpHelpButton_Click(object sender, EventArgs e)
		{
			// The training popup is as wide as this popup minus one margin on each side, and half
			// the screen's height tall.
			var dialog = new GenericPopup(Context, ParentView, Lang.Training, Lang.TrainingText, Width - Constants.Margin * 2, ScreenUtil.HeightPixels / 2);
			dialog.Show();
		}

		/// <summary>
		/// Converts a stat into a 0–100 percentage x and picks a style. Zero gets the empty style.
		/// Small non-zero values are raised to a minimum of 3, for example an x of 2 is drawn as 3.
		/// Life below 35 gets the critical style.
		/// </summary>
		void SetProgress(ProgressBar bar, ProfileStat stat)
		{
			// Bar has fixed range of 0 to 100
			var x = (int)Math.Round(stat.Current / stat.CurrentMax * 100);

			bar.Max = 100;
			var actualProgress = x;
			// At 0 set empty style, otherwise not empty
			if (x < 1)
			{
				bar.ProgressDrawable = Global.GetDrawable(Resource.Drawable.progress_bar_long_empty);
			}
			else
			{
				bar.ProgressDrawable = Global.GetDrawable(Resource.Drawable.progress_bar_long);

				// Minimum bar size is 3
				if (x < 4)
				{
					actualProgress = 3;
				}
			}

			bar.Progress = actualProgress;

			// Special case for player health; other stats keep the empty style at 0
			if (stat.Id == "player.life" && x < 35)
			{
				bar.ProgressDrawable = Global.GetDrawable(Resource.Drawable.progress_bar_long_crit);
			}
			else if (x >= 1)
			{
				bar.ProgressDrawable = Global.GetDrawable(Resource.Drawable.progress_bar_long);
			}
		}
	}
}
