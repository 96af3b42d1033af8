/*
 * Chapters numbered from 1. No member is zero, so default(Chapter) matches none of them.
 */
using pellavel;

namespace rpg {
	public enum Chapter {
		One = 1,
		Two = 2,
    Three = 3,
	}
}
