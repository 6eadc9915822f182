/*
 * Converts between a pixel length and a star ratio relative to a total; the two methods are
 * inverses.
 */
namespace Brivirel.Models.Basic;

public static class AvaloniaCalcules {
	public static double CalculeGridLength(double total, double asterisk) {
		// Example: total 100 and asterisk 2 give 200.
		return - asterisk * total / (1 + - asterisk);
	}

	public static double CalculeGridAsterisk(double total, double length) {
		// Example: total 100 and length 200 give 2.
		return -(length / (total - length));
	}
}
