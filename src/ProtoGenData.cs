/*
 * Declares one library class per ProtoData record type, each deriving from ProtoDataLibrary and
 * keeping its records in a public serialized List named Data. Every class overrides GetEnumerator
 * to wrap that list in a ProtoDataEnumerator of its own element type, so code that holds only the
 * base type can walk the records as ProtoData. Some libraries also implement Unity's OnValidate to
 * put one record into an empty list, using the id from ProtoSingleton of that type. Others carry a
 * LibraryDataSheetConnection attribute that names a data sheet, the record type and a
 * ClearOutOldData flag.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Tuning library whose OnValidate seeds one record into an empty list; the same seeding block
/// recurs in other libraries below, each with its own type in both the new expression and the
/// ProtoSingleton argument.
/// </summary>
public class ProtoCameraTuningLibrary : ProtoDataLibrary {
	/// <summary>
	/// Holds the records themselves; it is public and also marked SerializeField, so Unity saves it
	/// with the object and the inspector shows it. Both methods in the class read this one list,
	/// and nothing here replaces it.
	/// </summary>
	[SerializeField] public
		List<ProtoCameraTuning> Data;

	/// <summary>
	/// Unity calls OnValidate in the editor when the object is loaded or a value changes in the
	/// inspector. The check looks only at Count: a list with one or more entries is left untouched,
	/// so extra entries or a different id are not corrected here. Deleting the last entry in the
	/// inspector makes the next call add a fresh one.
	/// </summary>
	public void OnValidate() {
		if (Data.Count == 0) {
			// The new record's id is read from ProtoSingleton<ProtoCameraTuning>.Id.Id rather than
			// left at its default, so a seeded record carries that id, and its other fields keep
			// the defaults of a new ProtoCameraTuning. For example, an empty list gives Count 0,
			// the branch runs, and Count becomes 1.
			Data.Add(new ProtoCameraTuning {
					id = ProtoSingleton<ProtoCameraTuning>.Id.Id
				});
		}
	}

	/// <summary>
	/// Hands the Data list to a ProtoDataEnumerator typed to ProtoCameraTuning; because the return
	/// type is IEnumerator&lt;ProtoData&gt;, callers going through the base class see each entry as
	/// ProtoData. An empty list yields an enumerator with nothing to visit.
	/// </summary>
	public override IEnumerator<ProtoData> GetEnumerator() {
		return new ProtoDataEnumerator<ProtoCameraTuning>(Data);
	}
}

/// <summary>
/// Library without OnValidate or a sheet attribute, so nothing in this class adds records and an
/// empty list stays empty here.
/// </summary>
public class ProtoCellViewLibrary : ProtoDataLibrary {
	[SerializeField] public
		List<ProtoCellView> Data;

	public override IEnumerator<ProtoData> GetEnumerator() {
		return new ProtoDataEnumerator<ProtoCellView>(Data);
	}
}

/// <summary>
/// Links this library to the data sheet named AbilitySets; ProtoDataType matches the element type
/// of Data, and ClearOutOldData is true. The same three arguments appear on each connected library
/// below, with only the type, sheet name and flag changing.
/// </summary>
[LibraryDataSheetConnection(ProtoDataType=typeof(ProtoCharacterAbilitySet), DataSheetName="AbilitySets", ClearOutOldData=true)]
public class ProtoCharacterAbilitySetLibrary : ProtoDataLibrary {
	[SerializeField] public
		List<ProtoCharacterAbilitySet> Data;

	public override IEnumerator<ProtoData> GetEnumerator() {
		return new ProtoDataEnumerator<ProtoCharacterAbilitySet>(Data);
	}
}

public class ProtoCharacterAILibrary : ProtoDataLibrary {
	[SerializeField] public
		List<ProtoCharacterAI> Data;

	public override IEnumerator<ProtoData> GetEnumerator() {
		return new ProtoDataEnumerator<ProtoCharacterAI>(Data);
	}
}

/// <summary>
/// Connected to the Characters sheet; ProtoCharacterAbilitySet, ProtoCharacterStats and
/// ProtoCharacter each have their own sheet, while the AI, skin and view libraries nearby have
/// none.
/// </summary>
[LibraryDataSheetConnection(ProtoDataType=typeof(ProtoCharacter), DataSheetName="Characters", ClearOutOldData=true)]
public class ProtoCharacterLibrary : ProtoDataLibrary {
	[SerializeField] public
		List<ProtoCharacter> Data;

	public override IEnumerator<ProtoData> GetEnumerator() {
		return new ProtoDataEnumerator<ProtoCharacter>(Data);
	}
}

public class ProtoCharacterSkinLibrary : ProtoDataLibrary {
	[SerializeField] public
		List<ProtoCharacterSkin> Data;

	public override IEnumerator<ProtoData> GetEnumerator() {
		return new ProtoDataEnumerator<ProtoCharacterSkin>(Data);
	}
}

/// <summary>
/// The sheet name Stats does not repeat the class name, so searching by the type name will not find
/// the sheet link; the attribute's DataSheetName is the value to look for.
/// </summary>
[LibraryDataSheetConnection(ProtoDataType=typeof(ProtoCharacterStats), DataSheetName="Stats", ClearOutOldData=true)]
public class ProtoCharacterStatsLibrary : ProtoDataLibrary {
	[SerializeField] public
		List<ProtoCharacterStats> Data;

	public override IEnumerator<ProtoData> GetEnumerator() {
		return new ProtoDataEnumerator<ProtoCharacterStats>(Data);
	}
}

public class ProtoCharacterViewLibrary : ProtoDataLibrary {
	[SerializeField] public
		List<ProtoCharacterView> Data;

	public override IEnumerator<ProtoData> GetEnumerator() {
		return new ProtoDataEnumerator<ProtoCharacterView>(Data);
	}
}

/// <summary>
/// Connected to the Chests sheet, whereas ProtoChestSharedDataLibrary just below has no attribute
/// and so no sheet link in this file.
/// </summary>
[LibraryDataSheetConnection(ProtoDataType=typeof(ProtoChest), DataSheetName="Chests", ClearOutOldData=true)]
public class ProtoChestLibrary : ProtoDataLibrary {
	[SerializeField] public
		List<ProtoChest> Data;

	public override IEnumerator<ProtoData> GetEnumerator() {
		return new ProtoDataEnumerator<ProtoChest>(Data);
	}
}

public class ProtoChestSharedDataLibrary : ProtoDataLibrary {
	[SerializeField] public
		List<ProtoChestSharedData> Data;

	public override IEnumerator<ProtoData> GetEnumerator() {
		return new ProtoDataEnumerator<ProtoChestSharedData>(Data);
	}
}

public class ProtoColorLibrary : ProtoDataLibrary {
	[SerializeField] public
		List<ProtoColor> Data;

	public override IEnumerator<ProtoData> GetEnumerator() {
		return new ProtoDataEnumerator<ProtoColor>(Data);
	}
}

public class ProtoColorTeamLibrary : ProtoDataLibrary {
	[SerializeField] public
		List<ProtoColorTeam> Data;

	public override IEnumerator<ProtoData> GetEnumerator() {
		return new ProtoDataEnumerator<ProtoColorTeam>(Data);
	}
}

/// <summary>
/// Second tuning library with the seeding OnValidate; the block is identical apart from using
/// ProtoConductorTuning for both the record and the ProtoSingleton id.
/// </summary>
public class ProtoConductorTuningLibrary : ProtoDataLibrary {
	[SerializeField] public
		List<ProtoConductorTuning> Data;

	public void OnValidate() {
		if (Data.Count == 0) {
			Data.Add(new ProtoConductorTuning {
					id = ProtoSingleton<ProtoConductorTuning>.Id.Id
				});
		}
	}

	public override IEnumerator<ProtoData> GetEnumerator() {
		return new ProtoDataEnumerator<ProtoConductorTuning>(Data);
	}
}

public class ProtoControlModeTuningLibrary : ProtoDataLibrary {
	[SerializeField] public
		List<ProtoControlModeTuning> Data;

	public void OnValidate() {
		if (Data.Count == 0) {
			Data.Add(new ProtoControlModeTuning {
					id = ProtoSingleton<ProtoControlModeTuning>.Id.Id
				});
		}
	}

	public override IEnumerator<ProtoData> GetEnumerator() {
		return new ProtoDataEnumerator<ProtoControlModeTuning>(Data);
	}
}

/// <summary>
/// Has both a sheet connection to Countries and the seeding OnValidate; ProtoMetagameTuningLibrary
/// is the only other library here that combines the two.
/// </summary>
[LibraryDataSheetConnection(ProtoDataType=typeof(ProtoCountryInfoTuning), DataSheetName="Countries", ClearOutOldData=true)]
public class ProtoCountryInfoTuningLibrary : ProtoDataLibrary {
	[SerializeField] public
		List<ProtoCountryInfoTuning> Data;

	/// <summary>
	/// As elsewhere, an empty list receives one ProtoCountryInfoTuning whose id comes from
	/// ProtoSingleton&lt;ProtoCountryInfoTuning&gt;.Id.Id, and a non-empty list is left as it is.
	/// </summary>
	public void OnValidate() {
		if (Data.Count == 0) {
			Data.Add(new ProtoCountryInfoTuning {
					id = ProtoSingleton<ProtoCountryInfoTuning>.Id.Id
				});
		}
	}

	public override IEnumerator<ProtoData> GetEnumerator() {
		return new ProtoDataEnumerator<ProtoCountryInfoTuning>(Data);
	}
}

public class ProtoCreditsTuningLibrary : ProtoDataLibrary {
	[SerializeField] public
		List<ProtoCreditsTuning> Data;

	public void OnValidate() {
		if (Data.Count == 0) {
			Data.Add(new ProtoCreditsTuning {
					id = ProtoSingleton<ProtoCreditsTuning>.Id.Id
				});
		}
	}

	public override IEnumerator<ProtoData> GetEnumerator() {
		return new ProtoDataEnumerator<ProtoCreditsTuning>(Data);
	}
}

public class ProtoCurrencyLibrary : ProtoDataLibrary {
	[SerializeField] public
		List<ProtoCurrency> Data;

	public override IEnumerator<ProtoData> GetEnumerator() {
		return new ProtoDataEnumerator<ProtoCurrency>(Data);
	}
}

public class ProtoCurveLibrary : ProtoDataLibrary {
	[SerializeField] public
		List<ProtoCurve> Data;

	public override IEnumerator<ProtoData> GetEnumerator() {
		return new ProtoDataEnumerator<ProtoCurve>(Data);
	}
}

public class ProtoDrawGroupLibrary : ProtoDataLibrary {
	[SerializeField] public
		List<ProtoDrawGroup> Data;

	public override IEnumerator<ProtoData> GetEnumerator() {
		return new ProtoDataEnumerator<ProtoDrawGroup>(Data);
	}
}

public class ProtoDrawLibrary : ProtoDataLibrary {
	[SerializeField] public
		List<ProtoDraw> Data;

	public override IEnumerator<ProtoData> GetEnumerator() {
		return new ProtoDataEnumerator<ProtoDraw>(Data);
	}
}

public class ProtoGameModeDataTuningLibrary : ProtoDataLibrary {
	[SerializeField] public
		List<ProtoGameModeDataTuning> Data;

	public void OnValidate() {
		if (Data.Count == 0) {
			Data.Add(new ProtoGameModeDataTuning {
					id = ProtoSingleton<ProtoGameModeDataTuning>.Id.Id
				});
		}
	}

	public override IEnumerator<ProtoData> GetEnumerator() {
		return new ProtoDataEnumerator<ProtoGameModeDataTuning>(Data);
	}
}

public class ProtoGameModeLibrary : ProtoDataLibrary {
	[SerializeField] public
		List<ProtoGameMode> Data;

	public override IEnumerator<ProtoData> GetEnumerator() {
		return new ProtoDataEnumerator<ProtoGameMode>(Data);
	}
}

public class ProtoGameModifierLibrary : ProtoDataLibrary {
	[SerializeField] public
		List<ProtoGameModifier> Data;

	public override IEnumerator<ProtoData> GetEnumerator() {
		return new ProtoDataEnumerator<ProtoGameModifier>(Data);
	}
}

public class ProtoGameTuningLibrary : ProtoDataLibrary {
	[SerializeField] public
		List<ProtoGameTuning> Data;

	public void OnValidate() {
		if (Data.Count == 0) {
			Data.Add(new ProtoGameTuning {
					id = ProtoSingleton<ProtoGameTuning>.Id.Id
				});
		}
	}

	public override IEnumerator<ProtoData> GetEnumerator() {
		return new ProtoDataEnumerator<ProtoGameTuning>(Data);
	}
}

/// <summary>
/// The type name does not end in Tuning, yet this library uses the same single-record seeding as
/// the tuning libraries.
/// </summary>
public class ProtoGuildIconListLibrary : ProtoDataLibrary {
	[SerializeField] public
		List<ProtoGuildIconList> Data;

	public void OnValidate() {
		if (Data.Count == 0) {
			Data.Add(new ProtoGuildIconList {
					id = ProtoSingleton<ProtoGuildIconList>.Id.Id
				});
		}
	}

	public override IEnumerator<ProtoData> GetEnumerator() {
		return new ProtoDataEnumerator<ProtoGuildIconList>(Data);
	}
}

public class ProtoInAppPurchaseLibrary : ProtoDataLibrary {
	[SerializeField] public
		List<ProtoInAppPurchase> Data;

	public override IEnumerator<ProtoData> GetEnumerator() {
		return new ProtoDataEnumerator<ProtoInAppPurchase>(Data);
	}
}

public class ProtoInteractionTuningLibrary : ProtoDataLibrary {
	[SerializeField] public
		List<ProtoInteractionTuning> Data;

	public void OnValidate() {
		if (Data.Count == 0) {
			Data.Add(new ProtoInteractionTuning {
					id = ProtoSingleton<ProtoInteractionTuning>.Id.Id
				});
		}
	}

	public override IEnumerator<ProtoData> GetEnumerator() {
		return new ProtoDataEnumerator<ProtoInteractionTuning>(Data);
	}
}

/// <summary>
/// Connected to the Items sheet with ClearOutOldData set to true.
/// </summary>
[LibraryDataSheetConnection(ProtoDataType=typeof(ProtoItem), DataSheetName="Items", ClearOutOldData=true)]
public class ProtoItemLibrary : ProtoDataLibrary {
	[SerializeField] public
		List<ProtoItem> Data;

	public override IEnumerator<ProtoData> GetEnumerator() {
		return new ProtoDataEnumerator<ProtoItem>(Data);
	}
}

public class ProtoLobCurveLibrary : ProtoDataLibrary {
	[SerializeField] public
		List<ProtoLobCurve> Data;

	public override IEnumerator<ProtoData> GetEnumerator() {
		return new ProtoDataEnumerator<ProtoLobCurve>(Data);
	}
}

public class ProtoLocaleTuningLibrary : ProtoDataLibrary {
	[SerializeField] public
		List<ProtoLocaleTuning> Data;

	public void OnValidate() {
		if (Data.Count == 0) {
			Data.Add(new ProtoLocaleTuning {
					id = ProtoSingleton<ProtoLocaleTuning>.Id.Id
				});
		}
	}

	public override IEnumerator<ProtoData> GetEnumerator() {
		return new ProtoDataEnumerator<ProtoLocaleTuning>(Data);
	}
}

/// <summary>
/// ClearOutOldData is false here, the only such connection in this file; every other
/// LibraryDataSheetConnection sets it to true.
/// </summary>
[LibraryDataSheetConnection(ProtoDataType=typeof(ProtoLocalizedString), DataSheetName="Localization", ClearOutOldData=false)]
public class ProtoLocalizedStringLibrary : ProtoDataLibrary {
	[SerializeField] public
		List<ProtoLocalizedString> Data;

	public override IEnumerator<ProtoData> GetEnumerator() {
		return new ProtoDataEnumerator<ProtoLocalizedString>(Data);
	}
}

public class ProtoMapDataLibrary : ProtoDataLibrary {
	[SerializeField] public
		List<ProtoMapData> Data;

	public override IEnumerator<ProtoData> GetEnumerator() {
		return new ProtoDataEnumerator<ProtoMapData>(Data);
	}
}

[LibraryDataSheetConnection(ProtoDataType=typeof(ProtoMatchAward), DataSheetName="MatchAwards", ClearOutOldData=true)]
public class ProtoMatchAwardLibrary : ProtoDataLibrary {
	[SerializeField] public
		List<ProtoMatchAward> Data;

	public override IEnumerator<ProtoData> GetEnumerator() {
		return new ProtoDataEnumerator<ProtoMatchAward>(Data);
	}
}

/// <summary>
/// The sheet name Metagame_Old differs from the type name; this library also seeds an empty list
/// through OnValidate below.
/// </summary>
[LibraryDataSheetConnection(ProtoDataType=typeof(ProtoMetagameTuning), DataSheetName="Metagame_Old", ClearOutOldData=true)]
public class ProtoMetagameTuningLibrary : ProtoDataLibrary {
	[SerializeField] public
		List<ProtoMetagameTuning> Data;

	public void OnValidate() {
		if (Data.Count == 0) {
			Data.Add(new ProtoMetagameTuning {
					id = ProtoSingleton<ProtoMetagameTuning>.Id.Id
				});
		}
	}

	public override IEnumerator<ProtoData> GetEnumerator() {
		return new ProtoDataEnumerator<ProtoMetagameTuning>(Data);
	}
}

public class ProtoOverlayTuningLibrary : ProtoDataLibrary {
	[SerializeField] public
		List<ProtoOverlayTuning> Data;

	public void OnValidate() {
		if (Data.Count == 0) {
			Data.Add(new ProtoOverlayTuning {
					id = ProtoSingleton<ProtoOverlayTuning>.Id.Id
				});
		}
	}

	public override IEnumerator<ProtoData> GetEnumerator() {
		return new ProtoDataEnumerator<ProtoOverlayTuning>(Data);
	}
}

public class ProtoPerfTestLibrary : ProtoDataLibrary {
	[SerializeField] public
		List<ProtoPerfTest> Data;

	public override IEnumerator<ProtoData> GetEnumerator() {
		return new ProtoDataEnumerator<ProtoPerfTest>(Data);
	}
}

public class ProtoPerlinCurveLibrary : ProtoDataLibrary {
	[SerializeField] public
		List<ProtoPerlinCurve> Data;

	public override IEnumerator<ProtoData> GetEnumerator() {
		return new ProtoDataEnumerator<ProtoPerlinCurve>(Data);
	}
}

/// <summary>
/// Profile icon tuning follows the seeding pattern; an empty list gets one ProtoProfileIconTuning
/// carrying the ProtoSingleton id.
/// </summary>
public class ProtoProfileIconTuningLibrary : ProtoDataLibrary {
	[SerializeField] public
		List<ProtoProfileIconTuning> Data;

	public void OnValidate() {
		if (Data.Count == 0) {
			Data.Add(new ProtoProfileIconTuning {
					id = ProtoSingleton<ProtoProfileIconTuning>.Id.Id
				});
		}
	}

	public override IEnumerator<ProtoData> GetEnumerator() {
		return new ProtoDataEnumerator<ProtoProfileIconTuning>(Data);
	}
}

/// <summary>
/// Connected to the Projectiles sheet.
/// </summary>
[LibraryDataSheetConnection(ProtoDataType=typeof(ProtoProjectile), DataSheetName="Projectiles", ClearOutOldData=true)]
public class ProtoProjectileLibrary : ProtoDataLibrary {
	[SerializeField] public
		List<ProtoProjectile> Data;

	public override IEnumerator<ProtoData> GetEnumerator() {
		return new ProtoDataEnumerator<ProtoProjectile>(Data);
	}
}

public class ProtoShopTransactionLibrary : ProtoDataLibrary {
	[SerializeField] public
		List<ProtoShopTransaction> Data;

	public override IEnumerator<ProtoData> GetEnumerator() {
		return new ProtoDataEnumerator<ProtoShopTransaction>(Data);
	}
}

/// <summary>
/// The sheet is named Effects rather than after ProtoStatusEffect; the paired
/// ProtoStatusEffectViewLibrary below has no connection.
/// </summary>
[LibraryDataSheetConnection(ProtoDataType=typeof(ProtoStatusEffect), DataSheetName="Effects", ClearOutOldData=true)]
public class ProtoStatusEffectLibrary : ProtoDataLibrary {
	[SerializeField] public
		List<ProtoStatusEffect> Data;

	public override IEnumerator<ProtoData> GetEnumerator() {
		return new ProtoDataEnumerator<ProtoStatusEffect>(Data);
	}
}

public class ProtoStatusEffectViewLibrary : ProtoDataLibrary {
	[SerializeField] public
		List<ProtoStatusEffectView> Data;

	public override IEnumerator<ProtoData> GetEnumerator() {
		return new ProtoDataEnumerator<ProtoStatusEffectView>(Data);
	}
}

public class ProtoTextStyleLibrary : ProtoDataLibrary {
	[SerializeField] public
		List<ProtoTextStyle> Data;

	public override IEnumerator<ProtoData> GetEnumerator() {
		return new ProtoDataEnumerator<ProtoTextStyle>(Data);
	}
}

public class ProtoTileSetLibrary : ProtoDataLibrary {
	[SerializeField] public
		List<ProtoTileSet> Data;

	public override IEnumerator<ProtoData> GetEnumerator() {
		return new ProtoDataEnumerator<ProtoTileSet>(Data);
	}
}

public class ProtoTutorialSequenceLibrary : ProtoDataLibrary {
	[SerializeField] public
		List<ProtoTutorialSequence> Data;

	public override IEnumerator<ProtoData> GetEnumerator() {
		return new ProtoDataEnumerator<ProtoTutorialSequence>(Data);
	}
}

public class ProtoUIGameElementLibrary : ProtoDataLibrary {
	[SerializeField] public
		List<ProtoUIGameElement> Data;

	public override IEnumerator<ProtoData> GetEnumerator() {
		return new ProtoDataEnumerator<ProtoUIGameElement>(Data);
	}
}

/// <summary>
/// UI tuning library, the last one in this file with the seeding OnValidate.
/// </summary>
public class ProtoUITuningLibrary : ProtoDataLibrary {
	[SerializeField] public
		List<ProtoUITuning> Data;

	public void OnValidate() {
		if (Data.Count == 0) {
			Data.Add(new ProtoUITuning {
					id = ProtoSingleton<ProtoUITuning>.Id.Id
				});
		}
	}

	public override IEnumerator<ProtoData> GetEnumerator() {
		return new ProtoDataEnumerator<ProtoUITuning>(Data);
	}
}

/// <summary>
/// Last library here, with no seeding and no sheet link, only the Data list and its typed
/// enumerator.
/// </summary>
public class ProtoVisualEffectLibrary : ProtoDataLibrary {
	[SerializeField] public
		List<ProtoVisualEffect> Data;

	public override IEnumerator<ProtoData> GetEnumerator() {
		return new ProtoDataEnumerator<ProtoVisualEffect>(Data);
	}
}
