using System;

namespace meedit60
{
	public class ISBN
	{
		/// <summary>
		/// Keeps the first nine characters of a 10-digit number and drops its check digit. It
		/// prefixes 978 and appends a new EAN check digit. Shorter input or non-digits among those
		/// nine throw.
		/// </summary>
		public string GetISBN13(string ISBN)
		{
			string ar = "978" + ISBN.Substring(0, 9);
			int a = Convert.ToInt32(ar.Substring(0, 1));
			// Positions counted from 0 weigh 1 when even and 3 when odd.
			int c = Convert.ToInt32(Convert.ToInt32(ar.Substring(1, 1)) * 3);
			int e = Convert.ToInt32(ar.Substring(2, 1));
			int m = Convert.ToInt32(Convert.ToInt32(ar.Substring(3, 1)) * 3);
			int n = Convert.ToInt32(ar.Substring(4, 1));
			int p = Convert.ToInt32(Convert.ToInt32(ar.Substring(5, 1)) * 3);
			int s = Convert.ToInt32(ar.Substring(6, 1));
			int t = Convert.ToInt32(Convert.ToInt32(ar.Substring(7, 1)) * 3);
			int v = Convert.ToInt32(ar.Substring(8, 1));
			int x = Convert.ToInt32(Convert.ToInt32(ar.Substring(9, 1)) * 3);
			int y = Convert.ToInt32(ar.Substring(10, 1));
			int ap = Convert.ToInt32(Convert.ToInt32(ar.Substring(11, 1)) * 3);
			// A sum of 83 gives 10 - 3 = 7; a sum ending in 0 gives 10, which is folded to 0
			// below.
			int aq = 10 - ((a + c + e + m + n + p + s + t + v + x + y + ap) % 10);
			if (aq == 10)
			{
				aq = 0;
			}
			return ar + aq;
		}

		/// <summary>
		/// Null, empty, or any length other than 10 or 13 after removing dashes yields false.
		/// </summary>
		public bool TryValidate(string isbn)
		{
			bool returnValue = false;
			if (!string.IsNullOrEmpty(isbn))
			{
				if (isbn.Contains("-"))
				{
					isbn = isbn.Replace("-", "");
				}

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

		// ISBN 10 is being phased out, but for anything pre-2005 ISBN 10 is
		// the only code
		// Numbers are 0-9, with X ending the code as a "10" where required
		// Example format: 819311338X (with the X in the last place)
		private bool IsValidIsbn10(string isbn10)
		{
			bool isValid = false;
			if (!string.IsNullOrEmpty(isbn10))
			{
				// remove dashes, which are allowed but not
				// considered part of the ISBN code
				if (isbn10.Contains("-"))
				{
					isbn10 = isbn10.Replace("-", "");
				}

				// if we don't have enough numbers, automatically return FALSE
				long test;
				// Only the first nine characters must parse, because the last may be X.
				if (isbn10.Length != 10 || !long.TryParse(isbn10.Substring(0, isbn10.Length - 1), out test))
				{
					return false;
				}

				// The last place in an ISBN 10 is normally numeric when considered
				// with the rest of the string, but it can be an X, which is a 10
				char lastChar = isbn10[isbn10.Length - 1];
				int sum = 0;
				int remainder;

				// Iterate through the first nine numbers
				for (int i = 0; i < 9; i++)
				{
					// With weights 1 to 9, the sum mod 11 equals the check digit itself, with 10
					// written as X.
					sum += int.Parse(isbn10[i].ToString()) * (i + 1);
				}

				remainder = sum % 11;

				// Only an uppercase X is accepted here.
				if (lastChar == 'X')
				{
					isValid = remainder == 10;
				}
				else if (int.TryParse(lastChar.ToString(), out sum))
				{
					isValid = remainder == int.Parse(lastChar.ToString());
				}
			}

			return isValid;
		}

		// Beginning in 2007 (if memory serves), the ISBN code changed to ISBN 13
		// Numbers are only 0-9
		// Example format: 9780819311338
		private bool IsValidIsbn13(string isbn13)
		{
			bool isValid = false;
			if (!string.IsNullOrEmpty(isbn13))
			{
				// remove dashes, which are allowed but not
				// considered part of the ISBN code
				if (isbn13.Contains("-"))
				{
					isbn13 = isbn13.Replace("-", "");
				}

				// if we don't have enough numbers, automatically return FALSE
				long test;
				if (isbn13.Length != 13 || !long.TryParse(isbn13, out test))
				{
					return false;
				}

				// validation code given:
				// http://www.codeproject.com/Code/EAN-UPC-Validation.asp
				// which lead to: 
				// http://www.codeproject.com/Articles/40702/A-Complete-UPC-EAN-Barcode-Validation-Library-in

				//Test UPC Code for ISBN-13 and some EAN's
				int sum = 0;
				int remainder;
				int checkdigit;

                // Calculate EAN checksum
                for (int i = 0; i < 12; i++)
                {
                    sum += int.Parse(
                        isbn13[i].ToString()) * (((i % 2) == 1) ? 3 : 1);
                }
                remainder = sum % 10;
                // A remainder of 0 gives 10 here, which is folded to 0 below.
                checkdigit = 10 - remainder;

                if (checkdigit == 10)
				{
					checkdigit = 0;
				}

				isValid = checkdigit == int.Parse(isbn13[12].ToString());
			}

			return isValid;
		}
	}
}
