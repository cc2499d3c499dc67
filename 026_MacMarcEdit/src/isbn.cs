/*
 * Converts an ISBN-10 to an ISBN-13 and checks the check digit of either form. TryValidate is the
 * public check: it removes hyphens and picks the 10-digit or 13-digit rule by length.
 */
using System;
using System.Linq;

namespace Mac_MarcEdit{
	public static class isbn{
		#region ISBN-13
		/// <summary>
		/// This method takes a valid ISBN10, and converts it to 13
		/// </summary>
		public static string GetISBN13(string ISBN)
		{
			//Prefix the first 9 digits with 978, weight the digits 1,3,1,3... and derive the check digit
			string temp = "978" + ISBN.Substring(0,9);
			// The input is not validated here; only its first nine characters are used, so its own
			// check digit is dropped.
			int digit1 = System.Convert.ToInt32(temp.Substring(0,1));
			int digit2 = System.Convert.ToInt32(System.Convert.ToInt32(temp.Substring(1,1))*3);
			int digit3 = System.Convert.ToInt32(temp.Substring(2,1));
			int digit4 = System.Convert.ToInt32(System.Convert.ToInt32(temp.Substring(3,1))*3);
			int digit5 = System.Convert.ToInt32(temp.Substring(4,1));
			int digit6 = System.Convert.ToInt32(System.Convert.ToInt32(temp.Substring(5,1))*3);
			int digit7 = System.Convert.ToInt32(temp.Substring(6,1));
			int digit8 = System.Convert.ToInt32(System.Convert.ToInt32(temp.Substring(7,1))*3);
			int digit9 = System.Convert.ToInt32(temp.Substring(8,1));
			int digit10 = System.Convert.ToInt32(System.Convert.ToInt32(temp.Substring(9,1))*3);
			int digit11 = System.Convert.ToInt32(temp.Substring(10,1));
			int digit12 = System.Convert.ToInt32(System.Convert.ToInt32(temp.Substring(11,1))*3);
			// For 0306406152, the digits of "978030640615" weighted 1,3,1,3... sum to 93, so the
			// check digit is 10 - 3 = 7, giving 9780306406157.
			int checkDigit = 10 - ((digit1 + digit2 + digit3 + digit4 + digit5 + digit6 + digit7 + digit8 + digit9 + digit10 + digit11 + digit12) % 10);
			if (checkDigit == 10){
				checkDigit = 0;
			}

			return temp + checkDigit;
		}
		#endregion

		#region ISBN Validator methods
		/// <summary>
		/// Returns false for null, empty, or any length other than 10 or 13 after hyphens are
		/// removed; spaces are not removed.
		/// </summary>
		public static bool TryValidate(string isbn)
		{
			bool returnValue = false;
			if (!string.IsNullOrEmpty(isbn))
			{
				if (isbn.Contains("-")) isbn = isbn.Replace("-", "");
				switch (isbn.Length)
				{
					case 10:
						returnValue = IsValidIsbn10(isbn);
						break;
					case 13:
						returnValue = IsValidIsbn13(isbn);
						break;
				}
			}
			return returnValue;
		}

		private static bool IsValidIsbn13(string isbn13)
		{
			bool returnValue = false;
			if (!string.IsNullOrEmpty(isbn13))
			{
				//Remove any of the seperators that may be in the string
				if (isbn13.Contains("-")) isbn13 = isbn13.Replace("-", "");
				//determine that the length of the string is 13 and that the string only contains numbers
				bool isValid = isbn13.Length == 13;
				long temp;
				isValid = (isValid && (long.TryParse(isbn13, out temp)));
				if (!isValid) return isValid;

				int sum = 0;
				for (int i = 0; i < 12; i++)
				{
					// Even positions are weighted 1 and odd positions 3; for 9780306406157 the sum
					// is 93, remainder 3, check 7, which matches the last digit.
					sum += int.Parse(isbn13[i].ToString()) * ((i % 2 == 1) ? 3 : 1);
				}
				int remainder = sum % 10;
				int check = 10 - remainder;
				if (check == 10) check = 0;
				returnValue = (check == int.Parse(isbn13[12].ToString()));
			}
			return returnValue;
		}

		private static bool IsValidIsbn10(string isbn10)
		{
			bool returnValue = false;
			if (!string.IsNullOrEmpty(isbn10))
			{
				//Remove any of the seperators that may be in the string
				if (isbn10.Contains("-")) isbn10 = isbn10.Replace("-", "");

				bool blnValid = (isbn10.Length == 10);
				// Only the first nine characters must be numeric, because the last one may be "X".
				blnValid = (blnValid && long.TryParse(isbn10.Substring(0, isbn10.Length - 1), out _));
				if (!blnValid)
					return false;

				char checkSum = isbn10[isbn10.Length - 1];

				int sum = 0;
				for (int i = 0; i < 9; i++)
				{
					sum += int.Parse(isbn10[i].ToString()) * (i + 1);
				}
				// For 0306406152, the weights 1 to 9 give 145, and 145 mod 11 = 2, which matches
				// the final "2".
				int remainder = sum % 11;

				// Only an uppercase "X" stands for 10; a lowercase "x" fails the integer parse, so
				// the method returns false.
				if (checkSum == 'X')
				{
					returnValue = (remainder == 10);
				}
				else
				{
					if (int.TryParse(checkSum.ToString(), out sum))
					{
						returnValue = (remainder == int.Parse(checkSum.ToString()));
					}
				}
			}
			return returnValue;
		}
		#endregion
	}
}
