/*
 * Converts between product identifiers and their string tags: tag lookup indexes the Tag array by
 * the enum's integer value, and id lookup goes through the TagId dictionary.
 */
using System.Collections.Generic;

namespace MIMELIO {

public static class Product {
	public enum Id {
		Unknown = -1,
		Test = 0,
		MIMELIO = 2,
		KS = 3,
		Exp1 = 4,
		Exp2 = 5,
		Exp3 = 6,
		Mouse = 7,
		Ra = 8
	}
	
	public static string[] Tag =  {
		"[Unknown]",
		"Test",
		"MIMELIO",
		"KS",
		"Exp1",
		"Exp2",
		"Exp3",
		"Mouse",
		"Ra"
	};
	
	public static Dictionary<string, Id> TagId = new Dictionary<string, Id>() {
		{ "[Unknown]",	Id.Unknown },
		{ "Test",		Id.Test	},
		{ "MIMELIO",		Id.MIMELIO	},
		{ "KS",			Id.KS			},
		{ "Exp1",		Id.Exp1			},
		{ "Exp2",		Id.Exp2			},
		{ "Exp3",		Id.Exp3			},
		{ "Mouse",		Id.Mouse		},
		{ "Ra",			Id.Ra		}
	};
	
	public static string GetTagForId(Id id) {
		return Tag[(int)id];
	}
	
	/// <summary>
	/// Any tag missing from TagId, compared case-sensitively, yields Id.Unknown instead of
	/// throwing.
	/// </summary>
	public static Id GetIdForTag(string tag) {
		Id id;
		if (TagId.TryGetValue(tag, out id)) {
			return id;
		}
		
		return Id.Unknown;
	}
}
}
