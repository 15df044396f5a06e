/*
 * A WPF validation rule that rejects any value whose text has three or fewer characters, treating
 * null as empty.
 */
using System.Windows.Controls;
namespace ClientPlugins.Timelines.GoogleCalendar
{
	public class RequiredValidationRule : ValidationRule
	{
		public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
		{
			var result = new ValidationResult(true, null);
			object name = value;
			if (value == null)
				name = string.Empty;
			// Thus null and "abc" fail, while "abcd" passes.
			if (name.ToString().Length <= 3)
			{
				result = new ValidationResult(false, "The CalendarId should contain more than 3 character.");
			}
			return result;
		}
	}
}
