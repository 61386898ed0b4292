/*
 * A WPF value converter that turns the controller's remaining trial days into a countdown image
 * path and hands it to LicenseDialogImageLoader. The bound value and target type are only passed
 * through and play no part in the day count.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace TELTATRO.LicensingKit
{
	public class DaysLeftImageConverter: IValueConverter
	{
	    private LicenseController mController;
		public LicenseController Controller
		{
		    get { return mController; }
		    set { mController = value; }
		}

		public static DaysLeftImageConverter Instance = new DaysLeftImageConverter();

		public static readonly int smMaxTrialImages = 45;

		public object Convert(Object value, System.Type targetType,
			  Object parameter, System.Globalization.CultureInfo culture)
		{
			// A null parameter gives UnsetValue, although the parameter's content is not otherwise
			// used.
			if(parameter == null)
			{
				return DependencyProperty.UnsetValue;
			}

			int iTrialDaysLeft = 0;
			if(mController != null)
			{
				iTrialDaysLeft = mController.TrialDaysLeft;
			}

			if(iTrialDaysLeft < 0)
			{
				iTrialDaysLeft = 0;
			}

			if(iTrialDaysLeft > smMaxTrialImages)
			{
				iTrialDaysLeft = smMaxTrialImages;
			}

			// Days are clamped to 0..45 and printed with two digits: 7 gives CountDownDays\07.png,
			// 60 gives 45.png, and -3 or no controller gives 00.png.
			String imagePath = String.Format("CountDownDays\\{0:00}.png", iTrialDaysLeft);
			return LicenseDialogImageLoader.Instance.Convert(value, targetType, imagePath, culture);
		}

		public Object ConvertBack(Object value, Type targetType,
			  Object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
