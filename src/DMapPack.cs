/// <summary>
/// Answers whether a continent uses the CC center by pairing each line of the pack manager's
/// continent names with the same line of a newline-separated true/false list; names that match no
/// line give false.
/// </summary>
public class DMapPack : DPack {
	// STRINGS THAT USE PRECEEDING ONE
	public string continentUseCCCenter;


	public DMapPack () : base() {

	}

	public bool[] ContinentUseCCCenter { get { 
			string[] strings = continentUseCCCenter.Split ('\n');
			bool[] result = new bool[strings.Length];
			for (int i = 0; i < strings.Length; i++) {
				// Only "true" in any letter case counts as true, so "yes" or " true" become false.
				result [i] = strings [i].ToLower () == "true" ? true : false;
			}
			return result;
		} 
	}

	public bool IsContinentUseCCCenter(Continent continent) {
		string[] strings = PackManager.pack.continentNames.Split ('\n');
		for (int i = 0; i < strings.Length; i++) {
			if (continent.name == strings [i]) {
				return ContinentUseCCCenter [i];
			}
		}
		return false;
	}
}
