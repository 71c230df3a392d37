/*
 * Lists the twenty-four column kinds, numbered zero through twenty-three with explicit values, so
 * the stored numbers stay the same if members are reordered.
 */
namespace VelriRen.PSA.Common
{
	public enum ColumnType
	{
		PlainInt = 0,
		Image = 1,
		CheckBox = 2,
		Date = 3,
		DateTime = 4,
		DeadLine = 5,
		Phone = 6,
		CurrencyInteger = 7,
		Currency = 8,
		CurrencyNoDecimal = 9,
		CurrencySixDigits = 10,
		CurrencySevenDigits = 11,
		NumberInteger = 12,
		NumberTwoDecimal = 13,
		Percent = 14,
		Check = 15,
		Text = 16,
		Time = 17,
		NumberTwoDecimalRedFont = 18,
		NextStep = 19,
		NumberIntegerAsText = 20,
		NumberTwoDecimalAsText = 21,
		SrApproval = 22,
		SrLevel = 23
	}
}
