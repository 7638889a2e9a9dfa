/*
 * Converts the running game to one text string and rebuilds a game from such a string. Each
 * section property (setup, players, selection, lobby, online) has a getter that reads GameManager,
 * PackManager, UIManager or NetworkManager state and packs it into entries shaped "[code]ϟv1λv2…",
 * and a setter that unpacks a string into a GameStateData and writes the values back. Sections are
 * joined with the same entry separator, so a combined string is one flat list of entries. The
 * complete setter clears the current game, upgrades older string formats, then runs setup before
 * players, selection and online, because the later setters rely on the pack, map and game control
 * that setup provides.
 */
using ExitGames.Client.Photon;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public class GameState{

 	/// <summary>
 	/// Separates whole entries; Package joins on it and Unpack splits on it, so no packed value may
 	/// contain this character.
 	/// </summary>
 	private const string splitKeyPackage = "Σ";
 	/// <summary>
 	/// Separates the elements of one entry's value, e.g. "[3]ϟp1λp2" holds two player names;
 	/// per-player sub-lists use commas inside a single element instead.
 	/// </summary>
 	private const string splitKeyVars = "λ";
 	/// <summary>
 	/// Separates an entry's key from its value; Unpack keeps only the text before the first and
 	/// between the first and second occurrence.
 	/// </summary>
 	private const string splitKeyValue = "ϟ";

	/// <summary>
	/// The numeric values are written into stored strings as "[n]", so changing a number makes
	/// existing strings load under a different key. Codes are grouped by hundreds-ish bands per
	/// section, and declaration order does not have to follow value order.
	/// </summary>
	public enum eVariable : short{

		// players
		players_packId 				= 0,
        players_deckCardsType 		= 1,
        players_deckCardsCountry 	= 2,
        players_names 				= 3,
		players_idxColor			= 4,
		players_avatarIdx			= 5,
		players_avatarUrl			= 6,
        players_deviceIds 			= 8,
        players_units 				= 9,
        players_cards 				= 10,
        players_cardCountries 		= 11,
        players_bot 				= 12,
        players_countryPlayer 		= 13,
        players_countryUnits 		= 14,
        players_spectator 			= 15,
        players_countriesConquered 	= 16,
        players_ids                 = 17,
        players_serverSession       = 18,
        players_stats_dice       	= 20,
        players_stats_defeated      = 21,
        players_stats_lost          = 22,
        players_stats_moved         = 23,
        players_stats_movedAutomated= 24,
        players_stats_movedOffline  = 25,
        players_stats_defeatedOrder = 26,
        players_stats_countriesConquered = 27,

		// setup
		setup_mapPack				= 50,
		setup_botDifficulty			= 51,
		setup_isFortifyOnce			= 52,
		setup_gameMode				= 53,
		setup_turnTime				= 54,
		setup_isFixedCardValues		= 55,
		setup_gameID				= 56,

		// selection
		selection_player			= 100,
		selection_mode				= 101,
		selection_cardBonus			= 102,

		// lobby
		lobby_players_type			= 150,
		lobby_players_botSkill		= 151,
		lobby_players_botType		= 160,
		lobby_players_name			= 152,
		lobby_players_avatarUrl		= 153,
		lobby_players_avatarIdx		= 154,
		lobby_players_serverSession	= 155,
		lobby_players_deviceId		= 156,
		lobby_players_rank        	= 157,
		lobby_players_isAdult     	= 158,
		lobby_players_idxColor		= 159,

		// Online
		online_players_serverSession = 200,
		online_players_deviceID     = 201,
		online_players_rank         = 202,
		online_players_isAdult      = 203,

		// Rounds
		game_currentRound			= 250,
	}

	/// <summary>
	/// Builds the stored key, e.g. setup_mapPack gives "[50]". The brackets keep a search for "[5]"
	/// from matching inside "[50]".
	/// </summary>
	public static string GetVariable(eVariable variable){
		return "["+(short)variable+"]";
	}
	/// <summary>
	/// Builds the older dotted key form, e.g. setup_mapPack gives "setup.mapPack"; ConvertOldState
	/// rewrites these into the bracketed form.
	/// </summary>
	public static string GetVariableOld(eVariable variable){
		return variable.ToString().Replace("_",".");
	}

	/// <summary>
	/// Plain substring test over the whole packed string, without parsing, so it is true whenever
	/// the key text appears anywhere in it.
	/// </summary>
	private static bool Contains(string data, eVariable variable){
		return data.Contains(GetVariable(variable));
	}
	/// <summary>
	/// Packs a single value through ToString, e.g. (game_currentRound, 3) gives "[250]ϟ3" and a
	/// bool gives "True" or "False".
	/// </summary>
	private static string Pack(eVariable variable, object obj){
		return GetVariable(variable) + "ϟ" + obj.ToString();
	}
	/// <summary>
	/// A string[] argument binds here as the params array, so each string becomes one λ-separated
	/// element, e.g. {"0,2","", "1"} gives "[10]ϟ0,2λλ1".
	/// </summary>
	private static string Pack(eVariable variable, params object[] objects){
		List<string> saveList = new List<string>();
		foreach (var obj in objects)
			saveList.Add(obj.ToString());
		return GetVariable(variable) + "ϟ" + string.Join(splitKeyVars, saveList.ToArray());
	}
	/// <summary>
	/// Reads the member named by key from each item by reflection and emits exactly one element per
	/// item, so element i always describes objects[i] and positions stay aligned with other
	/// per-player or per-country entries. A key like "prop.field" reads public property prop and
	/// then public field field of its value; a plain key tries a public field, then a non-public
	/// instance field, then a public property getter.
	/// </summary>
	private static string Pack<T>(eVariable variable, string key, params T[] objects){
		List<string> saveList = new List<string>();
		foreach (var item in objects) {
			// access properties
			if(key.Contains(".")){
				// Only the first two dot-separated segments are used; anything after a second dot
				// is ignored.
				string prop = key.Split(new string[]{"."}, System.StringSplitOptions.None)[0];
				string field = key.Split(new string[]{"."}, System.StringSplitOptions.None)[1];

				Type itemType = item.GetType();
				PropertyInfo itemProp = itemType.GetProperty(prop);
				// A missing property still adds an empty element so later elements keep their
				// positions.
				if ( itemProp == null ){
					saveList.Add (string.Empty);
				}else{
					object propValue = itemProp.GetValue(item, null);
					Type propType = itemProp.PropertyType;
					FieldInfo fieldParam = propType.GetField(field);
					// A null property value is stored as an empty element rather than skipped.
					if(propValue != null)
						saveList.Add (fieldParam.GetValue(propValue).ToString ());
					else
						saveList.Add (string.Empty);
				}
			}else{ // acccess fields
				if (item == null){
					Debug.LogWarning("Error: One item of the array is null, key: "+key+ " in " + variable);
				}
				Type itemType = item.GetType ();
				FieldInfo itemFieldParam = itemType.GetField (key);
				string value = string.Empty;

				// Lets keys such as "_units" read a non-public instance field when no public field
				// has that name.
				if( itemFieldParam == null ){
					// private field?
					itemFieldParam = itemType.GetField(key, BindingFlags.Instance | BindingFlags.NonPublic);
				}

				if ( itemFieldParam != null ){
					// A null field value leaves value empty, so the element is written as "" after
					// the warning.
					if(itemFieldParam.GetValue (item) == null)
						Debug.LogWarning("Error: The key '"+key+"' not exists in array of " + objects.Length + "x");
					else
						value = itemFieldParam.GetValue (item).ToString ();
				}else{ 
					// Get property?
					PropertyInfo itemPropParam = itemType.GetProperty(key);
					var itemPropGetter = itemPropParam.GetGetMethod();
					if ( itemPropGetter != null){
						// The result is cast with "as string", so a property of any other type
						// yields null, which string.Join writes as an empty element.
						value = itemPropGetter.Invoke(item, new object[]{}) as string;	
					}
				}
				// Added once per item whatever branch ran, keeping the output length equal to
				// objects.Length.
				saveList.Add (value);
			}
		}
		// Example: two players named p1 and p2 with key "name" give "[3]ϟp1λp2".
		return GetVariable(variable) + "ϟ" + String.Join(splitKeyVars, saveList.ToArray());
	}
	/// <summary>
	/// Also used to merge already packed sections; since they share the same separator, nesting
	/// flattens into one entry list.
	/// </summary>
	private static string Package(params string[] obects){
		return string.Join(splitKeyPackage, obects);
	}
	/// <summary>
	/// Pieces without a key separator, such as empty pieces from a trailing separator, are skipped.
	/// Keys are stored with brackets, e.g. "[50]", and an empty value becomes a one-element array
	/// holding "".
	/// </summary>
	private static GameStateData Unpack(string data){
		string[] dataArray = data.Split(new string[]{splitKeyPackage}, System.StringSplitOptions.None);
		GameStateData gamestate = new GameStateData();
		foreach (var dataVariable in dataArray) {
			if(dataVariable.Contains(splitKeyValue)){
				string key = dataVariable.Split(new string[]{splitKeyValue}, System.StringSplitOptions.None)[0];
				string value = dataVariable.Split(new string[]{splitKeyValue}, System.StringSplitOptions.None)[1];
				string[] array = value.Split(new[]{splitKeyVars}, System.StringSplitOptions.None);
				gamestate.Add(key,array);
			}
		}
		return gamestate;
	}

 	#region GameInfo
   	/// <summary>
   	/// Returns an empty string when no game or current player exists, because the selection getter
   	/// reads the current player.
   	/// </summary>
   	public static string complete{
		get {
			if(GameManager.game == null || GameManager.game.player == null){
				return string.Empty;
			}
			List<string> list = new List<string>();
			list.Add(setup);
			list.Add(players);
			list.Add(selection);
			// The online section is only written while online and joined to a room, so offline
			// saves carry no online keys and the online setter then clears automation.
			if(NetworkManager.isOnline && NetworkManager.isJoined)
				list.Add(online);
			return Package(list.ToArray());
		}
		set {
			// Loading always starts from a cleared game and drops any live connection before
			// anything is applied.
			GameManager.ClearGame();
			if(NetworkManager.isConnected)
				NetworkManager.Disconnect();

			// replace old splitKeys
			if(value.Contains("#") && value.Contains("|") && value.Contains(">")){
				value = value.Replace("#","Σ");
				value = value.Replace("|","λ");
				value = value.Replace(">","ϟ");
			}

			// convert old state string
			if(value.Contains("setup.mapPack")){
				value = ConvertOldState(value);
			}
			
			// load new state variables
			if(!Contains(value,eVariable.setup_mapPack) ||
			   !Contains(value,eVariable.players_names)){
				Debug.Log("Incorrect save state, missing "+eVariable.setup_mapPack+" or "+eVariable.players_names);
				return;
			}

			// Each setter receives the full string and picks out only its own keys. The order
			// matters: setup sets and shows the pack and creates a game control if none exists,
			// players needs the map's countries, and selection and online return early without a
			// game.
			setup = value;
			players = value;
			selection = value;
			online = value;

			// start loaded game
			UIManager.game.OpenTray(BaseTray.eTray.gameStatus);
			
			UIManager.game.input.Clear();
			
			UIManager.Goto(BaseScreen.eState.game, true, true);

			UIManager.game.OpenTray(BaseTray.eTray.gameStatus);
	        UIManager.game.footer.ShowFooter();
			GameManager.StartNewsStatisticsAchievements();
		
	        // Resets the start time so timing for the loaded game counts from now.
	        GameManager.game.timeStarted = Time.time;
	        GameManager.isPaused = false;
				
			PackManager.map.isShowContinents = true;
			PackManager.map.isShowContinents = false;
		}
	}

	/// <summary>
	/// Upgrades an older string: rewrites every dotted key into bracket form, loads and shows the
	/// stored pack so its map countries exist, then replaces name-based values with indexes.
	/// Example: with map countries named A, B, C in that order, a deck country list "C λ A" becomes
	/// "2λ0".
	/// </summary>
	private static string ConvertOldState(string value){
		string log = value;
		string valueNew = value;
		// convert parameter keys
        foreach (eVariable var in Enum.GetValues(typeof(eVariable)))
        {
			valueNew = valueNew.Replace(GetVariableOld(var), GetVariable(var));
		}

		// Unpacked only after the key rewrite, so Get can find values by the new bracketed keys.
		GameStateData gs = Unpack (valueNew);
		string packId = gs.Get<string> (eVariable.players_packId);
		PackManager.SetPack(Data.packs[packId]);
		PackManager.Show(true);
		Country[] countriesAr = PackManager.map.countries;

		// convert country indexes countriesAr -> gameControl.countryCards
		string[] playerNames = gs.Get(eVariable.players_names);
		string[] countryIds = gs.Get(eVariable.players_deckCardsCountry);
		string[] deckCardsCountryIndex = new string[countryIds.Length];
		// Index of each stored country name in the map's country array; when a name matches no
		// country the slot stays null and is written as an empty element.
		for (int indexCountryId = 0; indexCountryId < deckCardsCountryIndex.Length; indexCountryId++) {
			for (int indexCountry = 0; indexCountry < countriesAr.Length; indexCountry++) {
				if(countriesAr[indexCountry].name == countryIds[indexCountryId])
					deckCardsCountryIndex[indexCountryId] = indexCountry.ToString();
			}
		}
		// The rewrite matches the whole original entry text, so it needs the unmodified countryIds
		// array read above.
		valueNew = ConvertReplaceValues(eVariable.players_deckCardsCountry, valueNew, countryIds, deckCardsCountryIndex);
		
		// convert countryPlayer: player names to indexOfPlayers 
		string[] countryPlayers = gs.Get(eVariable.players_countryPlayer);
		string[] countryPlayerIndex = new string[countryPlayers.Length];
		for (int indexCountryPLayer = 0; indexCountryPLayer < countryPlayerIndex.Length; indexCountryPLayer++) {
			// Maps each owner name to the position of that name in the stored player list; a later
			// duplicate name overwrites an earlier match.
			for (int indexPlayer = 0; indexPlayer < playerNames.Length; indexPlayer++) {
				if(playerNames[indexPlayer] == countryPlayers[indexCountryPLayer])
					countryPlayerIndex[indexCountryPLayer] = indexPlayer.ToString();
			}
		}
		valueNew = ConvertReplaceValues(eVariable.players_countryPlayer, valueNew, countryPlayers, countryPlayerIndex);


		// convert selection.player 
		string[] selectionPlayer = gs.Get(eVariable.selection_player);
		// Array.IndexOf returns -1 for an unknown name, so the selection is stored as "-1", which
		// the selection setter's upper-bound check lets through.
		string[] selectionIndex = new string[]{Array.IndexOf(playerNames,selectionPlayer[0]).ToString()};
		valueNew = ConvertReplaceValues(eVariable.selection_player, valueNew,selectionPlayer, selectionIndex);

		// convert cardCountries: countryNames to country indexes
		string[] cardCountries = gs.Get(eVariable.players_cardCountries);
		string[] cardCountryIndexes = new string[cardCountries.Length];
		// Same name-to-index mapping as the deck countries, applied to the per-player card country
		// lists.
		for (int indexPlayerCard = 0; indexPlayerCard < cardCountryIndexes.Length; indexPlayerCard++) {
			for (int indexCountry = 0; indexCountry < countriesAr.Length; indexCountry++) {
				if(countriesAr[indexCountry].name == cardCountries[indexPlayerCard])
					cardCountryIndexes[indexPlayerCard] = indexCountry.ToString();
			}
		}
		valueNew = ConvertReplaceValues(eVariable.players_cardCountries, valueNew, cardCountries, cardCountryIndexes);

		// Logs both the original and converted strings for comparison.
		Debug.Log("Conversion: \n\n\n"+log+"\n\n\n"+valueNew+"\n\n\n\n");
		return valueNew;
	}
	/// <summary>
	/// Rebuilds the exact entry text "[n]ϟold1λold2…" and swaps it for the same key with the new
	/// elements. If the entry is not found verbatim, an error is logged and the string is returned
	/// unchanged; null elements in replace become empty elements.
	/// </summary>
	private static string ConvertReplaceValues(eVariable variable, string value, string[] old, string[] replace){
		string find = GetVariable(variable) + splitKeyValue +  string.Join(splitKeyVars, old);
		string replacement  = GetVariable(variable) + splitKeyValue + string.Join(splitKeyVars, replace);
		if(!value.Contains(find)){
			Debug.LogError("Can not replace: "+variable+"\nFind: "+find+"\nReplace: "+replacement+"\n\nValue:\n"+value);
		}
		return value.Replace (find, replacement);
	}
    #endregion
    #region GamePlayers
	public static string players{
		get {
			// Empty when there is no game or no player, which makes the complete getter's packed
			// players section an empty entry that Unpack skips.
			if(GameManager.game == null || GameManager.players.Length <= 0)
				return string.Empty;

			int idx;

			// Player deck cards
			string[] playerDeckCardsType = new string[GameManager.players.Length];
			string[] playerDeckCardsCountry = new string[GameManager.players.Length];
			for(idx=0;idx<playerDeckCardsType.Length;idx++){
				string[] array1 = new string[GameManager.players[idx].cards.Count];
				for (int i = 0; i < GameManager.players[idx].cards.Count; i++) {
					array1[i] = ((int)GameManager.players[idx].cards[i].type).ToString();
				}
				playerDeckCardsType[idx] = String.Join(",",array1);
				
				string[] array2 = new string[GameManager.players[idx].cards.Count];
				for (int i = 0; i < GameManager.players[idx].cards.Count; i++) {
					if(GameManager.players[idx].cards[i].country != null)
						array2[i] = GameManager.players[idx].cards[i].country.Index.ToString();
					else
						array2[i] = string.Empty;
				}
				playerDeckCardsCountry[idx] = String.Join(",",array2);
			}
			
			// Each bot element is "true,focus,difficulty,type" for AI players or "false,,," for
			// humans; the setter reads the parts by position.
			string[] botFocuses = new string[GameManager.players.Length];
			for(idx=0;idx<botFocuses.Length;idx++){
				string[] array;
				if(GameManager.players[idx].ai == null){
					array = new string[]{"false",string.Empty,string.Empty,string.Empty};
				}else{
					array = new string[]{"true",GameManager.players[idx].ai.focus.ToString(),GameManager.players[idx].ai.difficulty.ToString(), GameManager.players[idx].ai.type.ToString()};
				}
				botFocuses[idx] = String.Join(",",array);
			}
			
			// All card indexes
			string[] cardIndexPool = new string[GameManager.game.cards.cardsPool.length];
			for (idx = 0; idx < cardIndexPool.Length; idx++) {
				cardIndexPool[idx] = GameManager.game.cards.cardsPool.array[idx].country == null ? string.Empty : GameManager.game.cards.cardsPool.array[idx].country.Index.ToString();
			}

			// All Country Players
			string[] countriesPlayers = new string[PackManager.map.countries.Length];
			for (idx = 0; idx < countriesPlayers.Length; idx++) {
				var player = PackManager.map.countries[idx].player;
				countriesPlayers[idx] = player == null ? string.Empty : player.idxPlayer.ToString();
			}

			// All Countries conquered
			string[] eDeadCountries = new string[GameManager.players.Length];
			for (idx = 0; idx < eDeadCountries.Length; idx++) {
				Player player = GameManager.players[idx];
				string[] eDeadCountriesSub = player.countriesConquered.Select(country => country.Index.ToString()).ToArray();
				eDeadCountries[idx] = String.Join(",",eDeadCountriesSub);
			}

			// All Stats Dice
			string[] statsDice = new string[GameManager.players.Length];
			for (idx = 0; idx < GameManager.players.Length; idx++) {
				Player player = GameManager.players[idx];
				statsDice[idx] = String.Join(",",player.statsDice.Select(x => x.ToString()).ToArray());
			}

			// All Stats Defeated
			string[] statsDefeatedOrderArray = GameManager.game
				.playersLost.Select(x=>x.idxPlayer.ToString()).ToArray();

			// Every entry below is an independent key, so their order here has no effect on
			// loading.
			string arg = Package(
				Pack(eVariable.players_packId,PackManager.pack.id),

				Pack(eVariable.players_deckCardsType, "type", GameManager.game.cards.cardsPool.array),
				Pack(eVariable.players_deckCardsCountry, cardIndexPool),

				Pack(eVariable.players_names,"name", GameManager.players),
				Pack(eVariable.players_idxColor,"idxColor", GameManager.players),
				Pack(eVariable.players_avatarIdx,"avatarIdx", GameManager.players),
				Pack(eVariable.players_avatarUrl,"avatarUrl", GameManager.players),

				Pack(eVariable.players_deviceIds,"deviceId", GameManager.players),

				Pack(eVariable.players_units,"unitsReadOnly", GameManager.players),

        		Pack(eVariable.players_cards, playerDeckCardsType),
				Pack(eVariable.players_cardCountries, playerDeckCardsCountry),

				Pack(eVariable.players_bot,botFocuses),

				Pack(eVariable.players_countryPlayer, countriesPlayers),
				Pack(eVariable.players_countryUnits, "_units", PackManager.map.countries),

				Pack(eVariable.players_countriesConquered, eDeadCountries),

				Pack(eVariable.players_spectator,"isSpectator", GameManager.players),
				Pack(eVariable.players_ids,"userId",GameManager.players),
				Pack(eVariable.players_serverSession,"serverSession",GameManager.players),

				Pack(eVariable.players_stats_dice, statsDice),
				Pack(eVariable.players_stats_defeated,"statsDefeated",GameManager.players),
				Pack(eVariable.players_stats_lost,"statsLost",GameManager.players),
				Pack(eVariable.players_stats_moved,"statsMoved",GameManager.players),
				Pack(eVariable.players_stats_movedAutomated,"statsMovedAutomated",GameManager.players),
				Pack(eVariable.players_stats_movedOffline,"statsMovedOffline",GameManager.players),
				Pack(eVariable.players_stats_countriesConquered,"statsCountriesConquered",GameManager.players),
				Pack(eVariable.players_stats_defeatedOrder, statsDefeatedOrderArray),

				Pack(eVariable.game_currentRound, GameManager.currentRound)
			);
			return arg;
		}
		// Rebuilds players and board from the unpacked values. Player objects are matched by name
		// to the existing GameManager.players so they are reused, and a new Player is made only
		// for unknown names. Most optional arrays are applied only up to the shorter of their
		// length and the player count, while card, bot, dice and country blocks require exactly
		// matching lengths and are skipped otherwise.
		set {
			GameStateData gs = Unpack(value);
	
			// world map
			if (gs.Contains(eVariable.players_packId)) {
				// The pack is switched only when none is loaded or its id differs, so reloading
				// the same map keeps the current pack.
				if(PackManager.pack == null || PackManager.pack.id != gs.Get<string>(eVariable.players_packId)){
					string packId = gs.Get<string>(eVariable.players_packId);
					PackManager.SetPack(Data.packs[packId]);
				}
			}

            // Players
			if (gs.Contains(eVariable.players_names) && gs.Contains(eVariable.players_units)) {
				// Units are read by the same position as names, so the units array must be at
				// least as long as the names array.
				string[] playerNames = gs.GetArray<string>(eVariable.players_names);
                int[] playerUnits = gs.GetArray<int>(eVariable.players_units);
				Player[] players = new Player[playerNames.Length];
                for (int i = 0; i < players.Length; i++) {
					bool found = false;
					// The first existing player with the same name is reused, so two stored
					// players with one name map onto the same object.
					for (int j = 0; j < GameManager.players.Length; j++) {
						if(GameManager.players[j].name == playerNames[i]){
							players[i] = GameManager.players[j];
							found = true;
							break;
						}
					}
					if(!found){
						players[i] = new Player(playerNames[i]);
					}
                    players[i].Units = playerUnits[i];
					if (players[i] == null)
						Debug.LogError("PLayer is null!!!!");
                }
				// setup player colors (first)
				int[] playerColors = new int[]{};
				if(gs.Contains(eVariable.players_idxColor))
					playerColors = gs.GetArray<int>(eVariable.players_idxColor);
				for (int i = 0; i < players.Length; i++) {
					if(i < playerColors.Length)
						players[i].idxColor = playerColors[i];
					else
						players[i].idxColor = i;
				}
				if(gs.Contains(eVariable.players_avatarIdx)){
					// players avatar
					int[] playerAvatars = gs.GetArray<int>(eVariable.players_avatarIdx);
					for (int i = 0; i < playerAvatars.Length; i++) {
						if(i < players.Length)
							players[i].avatarIdx = playerAvatars[i];
					}
				}
				
                // Player countries conquered (test)
				if(gs.Contains(eVariable.players_countriesConquered)){
					// read all players conquers
					string[] playerCountriesList = gs.GetArray<string>(eVariable.players_countriesConquered);
					// Conquered lists are applied only when there is one per player; each
					// comma-separated value must parse as an int and is matched against country
					// Index.
					if(playerCountriesList.Length == players.Length){
						for (int playerIndex = 0; playerIndex < players.Length; playerIndex++) {
							List<Country> conquered = new List<Country>();
							if(!String.IsNullOrEmpty(playerCountriesList[playerIndex])){
								string[] ar = playerCountriesList[playerIndex].Split(new[]{","}, StringSplitOptions.None);
								foreach (var countryEntry in ar) {
									// parse countries
									foreach (Country country in PackManager.map.countries) {
										if(country.Index == int.Parse(countryEntry)){
											conquered.Add(country);
											break;
										}
									}
								}
							}
							players[playerIndex].countriesConquered = conquered;
						}
					}
				}

				if(gs.Contains(eVariable.players_spectator)){
					// player spectator
					bool[] playerSpectator = gs.GetArray<bool>(eVariable.players_spectator);
					for (int i = 0; i < playerSpectator.Length; i++) {
						if(i < players.Length)
							players[i].isSpectator = playerSpectator[i];
					}
				}

				if(gs.Contains(eVariable.players_ids)){
					// player ids (int)
					int[] ids = gs.GetArray<int>(eVariable.players_ids);
					for (int i = 0; i < ids.Length; i++) {
						if(i < players.Length)
							players[i].userId = ids[i];
					}
				}

				if(gs.Contains(eVariable.players_serverSession)){
					// player ids (string)
					string[] idsSession = gs.GetArray<string>(eVariable.players_serverSession);
					for (int i = 0; i < idsSession.Length; i++) {
						if(i < players.Length){
							players[i].serverSession = idsSession[i];
						}
					}
				}

				if(gs.Contains(eVariable.players_avatarUrl)){
					// player avatar url
					string[] avatarUrl = gs.GetArray<string>(eVariable.players_avatarUrl);
					for (int i = 0; i < avatarUrl.Length; i++) {
						if(i < players.Length)
							players[i].avatarUrl = avatarUrl[i];
					}
				}

				if(gs.Contains(eVariable.players_deviceIds)){
					// player deviceIds
					string[] deviceIds = gs.GetArray<string>(eVariable.players_deviceIds);
					for (int i = 0; i < deviceIds.Length; i++) {
						// Network links are restored only while connected, by finding the room
						// player whose name equals the stored device id.
						if(i < players.Length && NetworkManager.isConnected){
							foreach (PhotonPlayer ph in NetworkManager.players) {
								if(ph.name == deviceIds[i]){
									players[i].SetupNet(ph);
									break;
								}
							}
						}
					}
				}

                // Global player deck cards
                // needs to be done before players units are set
                if (gs.Contains(eVariable.players_deckCardsType) && gs.Contains(eVariable.players_deckCardsCountry)) {
					
					string[] cardCountriesString = gs.GetArray<string>(eVariable.players_deckCardsCountry);
					Card.eCard[] cardTypes = gs.GetArray<Card.eCard>(eVariable.players_deckCardsType);

                    // The pool is replaced only when both arrays have one element per card. A
                    // non-numeric country value leaves the card without a country, and an
                    // out-of-range index is clamped, e.g. 99 on a 42-country map gives country 41.
                    if (cardCountriesString.Length == cardTypes.Length) {
                        Card[] cardPool = new Card[cardCountriesString.Length];
                        for (int i = 0; i < cardPool.Length; i++) {
							Country cardCountry = null;
							int countryIndex = 0;
							// get number from country indexes
							if(int.TryParse(cardCountriesString[i], out countryIndex)){
								// assert countryIndex within PackMap range
                            	cardCountry = PackManager.map.countries[Mathf.Clamp(countryIndex,0,PackManager.map.countries.Length-1)];
							}
							cardPool[i] = new Card(cardTypes[i], cardCountry);
                        }

						// init game control if not exist and no players saved in state!
						if (GameManager.game == null){
							// A placeholder game control with no countries is created only so the
							// card pool has somewhere to live.
							GameManager.game = new ClassicGameControl(0,new Country[]{});
						}
			
						// read and write card deck of the global game
						GameManager.game.cards.cardsPool.array = cardPool;
                    }
                }

				// From here on the blocks read GameManager.players, which is now the rebuilt array
				// in stored order.
				GameManager.players = players;

                // Country / Player and Units
				if (gs.Contains(eVariable.players_countryPlayer) && gs.Contains(eVariable.players_countryUnits)) {
					
                    string[] countryToPlayerArray = gs.GetArray<string>(eVariable.players_countryPlayer);
                    int[] countryToUnitArray = gs.GetArray<int>(eVariable.players_countryUnits);

					// Owners and units are applied only when both arrays have exactly one element
					// per map country.
					if(countryToPlayerArray.Length == countryToUnitArray.Length &&
					   countryToUnitArray.Length == PackManager.map.countries.Length){

						for (int i = 0; i < PackManager.map.countries.Length; i++) {
							Country country = PackManager.map.countries[i];
							// player idx
							bool playerFound = false;
							foreach (Player player in GameManager.players) {
								// Owner is matched by comparing idxPlayer text, so an empty
								// element matches no player and leaves the country unowned.
								if(player.idxPlayer.ToString() == countryToPlayerArray[i]){
									country.player = player;
									playerFound = true;
									break;
								}
							}
							// no player in this country
							if(!playerFound){
								country.player = null;
							}
							// assign unit size, player must be NULL already!!!
							country.units = countryToUnitArray[i];
							// Also clears any highlight left from the previous game.
							country.highlighted = false;
						}
					}
                }

				if (gs.Contains(eVariable.players_cards)) {

					// assign cards of players
					string[] playerCardTypes = gs.GetArray<string>(eVariable.players_cards);
					// Hands are rebuilt only when there is one element per player; each
					// comma-separated card type must parse as an int, and cards start without a
					// country until the next block fills it in.
					if(playerCardTypes.Length == GameManager.players.Length){

						for (int i = 0; i < playerCardTypes.Length; i++) {
							string[] array = playerCardTypes[i] == string.Empty ? new string[]{} : playerCardTypes[i].Split(new string[]{","}, StringSplitOptions.None);
							
							GameManager.players[i].cards = new List<Card>();// clear players deck
							for (int n = 0; n < array.Length; n++) {
								GameManager.players[i].cards.Add(new Card((Card.eCard)(int.Parse(array[n])),null));
							}
						}
					} // if playerCardTypes
				}

				// write country indexes to card decks
				if (gs.Contains(eVariable.players_cardCountries)) {

                    string[] playerCardsCountryIndexes = gs.GetArray<string>(eVariable.players_cardCountries);
                    // Runs after the hands are rebuilt because it writes into those Card objects;
                    // a player's list is applied only when its length equals that player's card
                    // count, and an index matching no country leaves the card's country null.
                    if (playerCardsCountryIndexes.Length == GameManager.players.Length) {

						// write to players card decks
                        for (int i = 0; i < playerCardsCountryIndexes.Length; i++) {
						string[] countryNamesInPlayerDeck = playerCardsCountryIndexes[i] == string.Empty ? new string[]{} : playerCardsCountryIndexes[i].Split(new string[]{","}, StringSplitOptions.None);

						// retrieve country index
                            if (countryNamesInPlayerDeck.Length == GameManager.players[i].cards.Count) {
                                for (int n = 0; n < countryNamesInPlayerDeck.Length; n++) {
									// reset empty decks
									GameManager.players[i].cards[n].country = null;
									// write decks
									foreach (var country in PackManager.map.countries) {
										if(country.Index.ToString() == countryNamesInPlayerDeck[n]){
	                                    	GameManager.players[i].cards[n].country = country;
											break;
										}
									}
                                }
                            }
                        }
					} // if countryCards.length
				}
	
				// player Bot
				if(gs.Contains(eVariable.players_bot)){
					string[] playerBotFocuses = gs.GetArray<string>(eVariable.players_bot);
					if(playerBotFocuses.Length == GameManager.players.Length){
						for (int i = 0; i < playerBotFocuses.Length; i++) {
							// Parts are read by position: flag, focus, difficulty and an optional
							// bot type that defaults to classic when absent.
							string[] playerBotFocus = playerBotFocuses[i].Split(new string[]{","}, StringSplitOptions.None);

							bool isBot = Settings.Convert<bool>(playerBotFocus[0]);
							if(isBot){

								AI.Focus botFocus = (AI.Focus)Enum.Parse(typeof(AI.Focus), playerBotFocus[1]);
								AI.Difficulty botDifficulty = (AI.Difficulty)Enum.Parse(typeof(AI.Difficulty), playerBotFocus[2]);
								AI.Type botType = (playerBotFocus.Length > 3) ? (AI.Type)Enum.Parse(typeof(AI.Type), playerBotFocus[3]) : AI.Type.classic;

								GameManager.players[i].ai = AI.CreateAI(
									botType,
									GameManager.players[i], 
									botDifficulty, 
									botFocus
								);

								GameManager.players[i].ai.SetFocus(botFocus);
							}else{
								GameManager.players[i].ai = null;
							}
						}
					}
				}
	
				if(gs.Contains(eVariable.players_stats_dice)){
					// player statsDice
					string[] dice = gs.GetArray<string>(eVariable.players_stats_dice);
					// Dice stats are applied only with one element per player; each
					// comma-separated value is parsed as an int.
					if(dice.Length == GameManager.players.Length){
						for (int i = 0; i < GameManager.players.Length; i++) {
							GameManager.players[i].statsDice = Array.ConvertAll(
								dice[i].Split(new[]{','}),
								s => int.Parse(s)
							);
						}
					}
				}

				if(gs.Contains(eVariable.players_stats_defeatedOrder)){

					// The lost list is cleared and refilled in stored order; empty elements and
					// indexes at or beyond the player count are skipped.
					GameManager.game.ResetPlayersLost();
					string[] defeatedOrder = gs.GetArray<string>(eVariable.players_stats_defeatedOrder);
					for (int i = 0; i < defeatedOrder.Length; i++) {
						if(defeatedOrder[i] != string.Empty){
							int idxPlayer = int.Parse(defeatedOrder[i]);
							if(idxPlayer<GameManager.players.Length)
								GameManager.game.playersLost.Add(GameManager.players[idxPlayer]);
						}
					}
				}
				
				// Each stat array is indexed by player position, so each present stat entry needs
				// at least one element per player.
				for (int i = 0; i < GameManager.players.Length; i++) {	
					if(gs.Contains(eVariable.players_stats_defeated)){
						GameManager.players[i].statsDefeated = gs.GetArray<int>(eVariable.players_stats_defeated)[i];
					}
					if(gs.Contains(eVariable.players_stats_lost)){
						GameManager.players[i].statsLost = gs.GetArray<int>(eVariable.players_stats_lost)[i];
					}			
					if(gs.Contains(eVariable.players_stats_moved)){
						GameManager.players[i].statsMoved = gs.GetArray<int>(eVariable.players_stats_moved)[i];
					}
					if(gs.Contains(eVariable.players_stats_movedAutomated)){
						GameManager.players[i].statsMovedAutomated = gs.GetArray<int>(eVariable.players_stats_movedAutomated)[i];
					}
					if(gs.Contains(eVariable.players_stats_movedOffline)){
						GameManager.players[i].statsMovedOffline = gs.GetArray<int>(eVariable.players_stats_movedOffline)[i];
					}
					if(gs.Contains(eVariable.players_stats_countriesConquered)){
						GameManager.players[i].statsCountriesConquered = gs.GetArray<int>(eVariable.players_stats_countriesConquered)[i];
					}
				}
				// Rounds
				if (gs.Contains(eVariable.game_currentRound)) {
					int currentRound = gs.Get<int>(eVariable.game_currentRound);
					GameManager.currentRound = currentRound;
				}
            }
		}
	}
    #endregion
    #region GameSetup
	public static string setup{
   		get {
			// Every value is written through ToString, so enums are stored by name and bools as
			// "True"/"False".
			string arg = Package(
	            Pack(eVariable.setup_mapPack, PackManager.pack.id),
				Pack(eVariable.setup_botDifficulty, GameManager.botDifficulty),
				Pack(eVariable.setup_isFortifyOnce, GameManager.isFortifyOnce),
	            Pack(eVariable.setup_gameMode, GameManager.gameMode),
				Pack(eVariable.setup_turnTime, GameManager.turnTime),
				Pack(eVariable.setup_isFixedCardValues, GameManager.isFixedCardValues),
				
				// [online] gameID, network game ID
				Pack(eVariable.setup_gameID, GameManager.session.gameID)
			);
			return arg;
		}
		set {
			// The map is shown even when the string has no pack key, using whatever pack is
			// already set.
			GameStateData gs = Unpack(value);

			if(gs.Contains(eVariable.setup_mapPack)){
				PackManager.SetPack(Data.packs[gs.Get<string>(eVariable.setup_mapPack)]);
			}
			PackManager.Show(true);

            if (gs.Contains(eVariable.setup_gameMode)) {
				// Enum values are parsed by name, matching how the getter stores them.
				GameManager.gameMode = (GameManager.eGameMode)Enum.Parse(typeof(GameManager.eGameMode), gs.Get<string>(eVariable.setup_gameMode));
			}
			
            if (gs.Contains(eVariable.setup_botDifficulty)) {
				GameManager.botDifficulty = (AI.Difficulty)Enum.Parse(typeof(AI.Difficulty), gs.Get<string>(eVariable.setup_botDifficulty));
			}
			
            if (gs.Contains(eVariable.setup_turnTime)) {
				string timeString = gs.Get<string>(eVariable.setup_turnTime);
				// An unknown turn-time name falls back to seconds60 instead of making Enum.Parse
				// throw.
				if(Enum.GetNames(typeof(GameManager.eTurnTime)).Contains(timeString)){
					GameManager.turnTime = (GameManager.eTurnTime)Enum.Parse(typeof(GameManager.eTurnTime), timeString);
				}else{
					GameManager.turnTime = GameManager.eTurnTime.seconds60;
				}
			}
			
            if (gs.Contains(eVariable.setup_isFortifyOnce)) {
				GameManager.isFortifyOnce = gs.Get<bool>(eVariable.setup_isFortifyOnce);
			}

            if (gs.Contains(eVariable.setup_isFixedCardValues)) {
				GameManager.isFixedCardValues = gs.Get<bool>(eVariable.setup_isFixedCardValues);
			}
			
			// [online] compare gameIDs
            if (gs.Contains(eVariable.setup_gameID)) {
				GameManager.session.gameID = gs.Get<string>(eVariable.setup_gameID);
			}

			// create instance of gameControl if not existant
			if (GameManager.game == null){
				GameManager.InitializeMode();
				GameManager.game = new ClassicGameControl(0,PackManager.map.countries);
			}
        }
    }
    #endregion
    #region GameSelection
	public static string selection{
    	get {
			// Stores the current player's idxPlayer, the mode by name and the card bonus.
			string arg = Package(
				Pack(eVariable.selection_player, GameManager.game.player.idxPlayer),
				Pack(eVariable.selection_mode, GameManager.game.mode),
				Pack(eVariable.selection_cardBonus, GameManager.game.cards.cardBonus)
			);
			return arg;
		}
		set {
			if(GameManager.game == null)
				return; // cant't apply selection to no existant gameControl
			
			GameStateData gs = Unpack(value);

            if (gs.Contains(eVariable.selection_player)) {
				int playerIndex =  gs.Get<int>(eVariable.selection_player);
				// Only an upper bound is checked, so the index must also be zero or more.
				if(playerIndex<GameManager.players.Length)
					GameManager.game.SetPlayer(GameManager.players[playerIndex],"GameState","Synchced selection");
			}
			
            if (gs.Contains(eVariable.selection_mode)) {
				GameManager.game.mode = (GameControl.eMode)Enum.Parse(typeof(GameControl.eMode), gs.Get<string>(eVariable.selection_mode));
			}
			
            if (gs.Contains(eVariable.selection_cardBonus)) {
				GameManager.game.cards.cardBonus = gs.Get<int>(eVariable.selection_cardBonus);
			}
        }
    }
    #endregion
    #region GameLobby
	public static string lobby{
		get {
			// Player types, bot skills and bot types are stored as their integer enum values.
			List<string> array = new List<string>();
			
			string[] playerTypes = new string[UIManager.settingsPlayers.listPlayers.Count];
			for (int i = 0; i < playerTypes.Length; i++) {
				playerTypes[i] = ((int)UIManager.settingsPlayers.listPlayers[i].type).ToString();
			}
			
			string[] playerSkills = new string[UIManager.settingsPlayers.listPlayers.Count];
			for (int i = 0; i < playerTypes.Length; i++) {
				playerSkills[i] = ((int)UIManager.settingsPlayers.listPlayers[i].botSkill).ToString();
			}

			string[] playerBotTypes = new string[UIManager.settingsPlayers.listPlayers.Count];
			for (int i = 0; i < playerTypes.Length; i++) {
				playerBotTypes[i] = ((int)UIManager.settingsPlayers.listPlayers[i].botType).ToString();
			}

			// only for host to sync
			if(NetworkManager.isHost){
				array.Add(Pack(eVariable.lobby_players_type,playerTypes));
				array.Add(Pack(eVariable.lobby_players_botSkill,playerSkills));
				array.Add(Pack(eVariable.lobby_players_botType,playerBotTypes));
				array.Add(Pack(eVariable.lobby_players_name,"name", UIManager.settingsPlayers.listPlayers.ToArray()));
				array.Add(Pack(eVariable.lobby_players_avatarUrl,"avatarUrl", UIManager.settingsPlayers.listPlayers.ToArray()));
				array.Add(Pack(eVariable.lobby_players_avatarIdx,"avatarIdx", UIManager.settingsPlayers.listPlayers.ToArray()));
				array.Add(Pack(eVariable.lobby_players_serverSession,"serverSession", UIManager.settingsPlayers.listPlayers.ToArray()));
				array.Add(Pack(eVariable.lobby_players_deviceId,"deviceId", UIManager.settingsPlayers.listPlayers.ToArray()));
				array.Add(Pack(eVariable.lobby_players_rank,"rank", UIManager.settingsPlayers.listPlayers.ToArray()));
				array.Add(Pack(eVariable.lobby_players_isAdult,"isAdult", UIManager.settingsPlayers.listPlayers.ToArray()));
			}

			array.Add(Pack(eVariable.lobby_players_idxColor,"idxColor", UIManager.settingsPlayers.listPlayers.ToArray()));

			return Package(array.ToArray());
		}
		// Ignored unless the player settings screen is open. The list is rebuilt when both type
		// and avatar entries are present, and colors are then applied by position.
		set {
			if(UIManager.current.state != BaseScreen.eState.settingsPlayers){
				return;
			}
			// set new QuickPlayers from
			GameStateData gs = Unpack(value);
			if (gs.Contains(eVariable.lobby_players_type) && 
				gs.Contains(eVariable.lobby_players_avatarIdx)) {
				
				int[] playerTypes = gs.GetArray<int>(eVariable.lobby_players_type);
				int[] avatarIdxs = gs.GetArray<int>(eVariable.lobby_players_avatarIdx);
				string[] avatarUrl = gs.GetArray<string>(eVariable.lobby_players_avatarUrl);
				string[] serverSession = gs.GetArray<string>(eVariable.lobby_players_serverSession);
				int[] rank = gs.GetArray<int>(eVariable.lobby_players_rank);
				bool[] isAdult = gs.GetArray<bool>(eVariable.lobby_players_isAdult);
				string[] deviceIds = gs.GetArray<string>(eVariable.lobby_players_deviceId);
				string[] name = gs.GetArray<string>(eVariable.lobby_players_name);
				int[] botSkill = gs.GetArray<int>(eVariable.lobby_players_botSkill);
				int[] botType = gs.GetArray<int>(eVariable.lobby_players_botType);

				// Every array is indexed by the type array's position, so each must have at least
				// as many elements; a null isAdult array gives true and a null botType array gives
				// classic.
				UIManager.settingsPlayers.listPlayers = new List<PlayerSelectInfo>();
				for (int i = 0; i < playerTypes.Length; i++) {
					var player = new PlayerSelectInfo();
					player.type = (PlayerSelectInfo.eType)playerTypes[i];
					player.rank = rank[i];
					player.isAdult = isAdult == null ? true : isAdult[i];
					player.avatarIdx = avatarIdxs[i];
					player.avatarUrl = avatarUrl[i];
					player.serverSession = serverSession[i];
					player.deviceId = deviceIds[i];
					player.name = name[i];
					player.botSkill = (AI.Difficulty)botSkill[i];
					if(botType != null)
						player.botType = (AI.Type)botType[i];
					else
						player.botType = AI.Type.classic;
					UIManager.settingsPlayers.listPlayers.Add(player);
				}
			}

			if(gs.Contains(eVariable.lobby_players_idxColor) && UIManager.settingsPlayers.listPlayers!=null && UIManager.settingsPlayers.listPlayers.Count > 0){
				int[] idxColors = gs.GetArray<int>(eVariable.lobby_players_idxColor);
				// Colors are written into the existing list by position, so there must be no more
				// colors than listed players.
				for (int i = 0; i < idxColors.Length; i++) {
					UIManager.settingsPlayers.listPlayers[i].idxColor = idxColors[i];
				}
			}
		}
    }
    #endregion
    #region GameOnline
	public static string online{
		get {
			List<string> array = new List<string>();
			// read server players
			string[] playerDeviceIds = new string[GameManager.players.Length];
			string[] playerServerSessions = new string[GameManager.players.Length];
			string[] playerRanks = new string[GameManager.players.Length];
			string[] playerAdult = new string[GameManager.players.Length];
			for (int i = 0; i < GameManager.players.Length; i++) {
				var player = GameManager.players[i];
				playerServerSessions[i] = player.serverSession;
				playerDeviceIds[i] = player.deviceId;
				playerRanks[i] = player.rank.ToString();
				playerAdult[i] = player.isAdult.ToString();
			}
			array.Add(Pack(eVariable.online_players_serverSession,playerServerSessions));
			array.Add(Pack(eVariable.online_players_deviceID,playerDeviceIds));
			array.Add(Pack(eVariable.online_players_rank,playerRanks));
			array.Add(Pack(eVariable.online_players_isAdult,playerAdult));

			return Package(array.ToArray());
		}
		// Needs a game with players already loaded. Each array is applied only when it has one
		// element per player, and then only where it carries a value: empty ids and ranks of zero
		// or less keep the current value, and AI players keep their adult flag.
		set {
			if(GameManager.game == null){
				Debug.LogError("Can't unpack online, no game available");
				return;
			}
			GameStateData gs = Unpack(value);
			if (gs.Contains(eVariable.online_players_serverSession)){
				
				string[] playerServerSessions = gs.GetArray<string>(eVariable.online_players_serverSession);
				if(playerServerSessions.Length == GameManager.players.Length){
					for (int i = 0; i < GameManager.players.Length; i++) {
						// dont overwrite existing ids
						if(!string.IsNullOrEmpty(playerServerSessions[i]))
							GameManager.players[i].serverSession = playerServerSessions[i];
					}
				}else{
					Debug.LogError("Can't unpack playersSeverSession, missmatch array length: "+playerServerSessions.Length+"/ "+GameManager.players.Length+" players");
				}
			}
			if (gs.Contains(eVariable.online_players_deviceID)){
			
				string[] playerDeviceIds = gs.GetArray<string>(eVariable.online_players_deviceID);
				if(playerDeviceIds.Length == GameManager.players.Length){
					for (int i = 0; i < GameManager.players.Length; i++) {
						// dont overwrite existing ids
						if(!string.IsNullOrEmpty(playerDeviceIds[i]))
							GameManager.players[i].deviceId = playerDeviceIds[i];
					}
				}else{
					Debug.LogError("Can't unpack online_players_deviceID, missmatch array length: "+playerDeviceIds.Length+"/ "+GameManager.players.Length+" players");
				}
			}
			if (gs.Contains(eVariable.online_players_rank)){
			
				int[] playerRanks = gs.GetArray<int>(eVariable.online_players_rank);
				if(playerRanks.Length == GameManager.players.Length){
					for (int i = 0; i < GameManager.players.Length; i++) {
						if(playerRanks[i] > 0)
							GameManager.players[i].rank = playerRanks[i];
					}
				}else{
					Debug.LogError("Can't unpack online_players_rank, missmatch array length: "+playerRanks.Length+"/ "+GameManager.players.Length+" players");
				}
			}
			if (gs.Contains(eVariable.online_players_isAdult)){
			
				bool[] playerAdult = gs.GetArray<bool>(eVariable.online_players_isAdult);
				if(playerAdult.Length == GameManager.players.Length){
					for (int i = 0; i < GameManager.players.Length; i++) {
						if(!GameManager.players[i].isAi)
							GameManager.players[i].isAdult = playerAdult[i];
					}
				}else{
					Debug.LogError("Can't unpack online_players_isAdult, missmatch array length: "+playerAdult.Length+"/ "+GameManager.players.Length+" players");
				}
			}

			// The presence of the device id entry marks a saved online game. Every human player
			// whose device id differs from this device is handed an expert bot of the game's
			// automated type; without that entry all human players are set back to non-automated.
			if(gs.Contains(eVariable.online_players_deviceID)){
				// restoring online game offline: other human players are automated
				Debug.Log("Restore online game offline");
				foreach (Player p in GameManager.players) {
					if(p.deviceId != Settings.deviceID && !p.isAi){
                        AI.Type type = GameManager.game.GetAutomatedBotType();
                        p.SetupAI(type, AI.Difficulty.expert);
						Debug.Log("Automate Player: "+p.name+" | Bot Type: " + type);
					}
				}
			}else{
				foreach (Player p in GameManager.players){
					if(!p.isAi)
						p.IsAutomated = false;
				}
			}
		}
    }
	#endregion
}
