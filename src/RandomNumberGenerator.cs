/*
 * Gives each configured entry a random number with its set digit count and indexes the entries by
 * id. SaveState copies the list out and rebuilds the dictionary on load, so a loaded game keeps
 * its numbers because Awake skips init.
 */
using UnityEngine;
using System.Collections.Generic;

public class RandomNumberGenerator : MonoBehaviour {
    public List<RandomNumber> numbers;
    public Dictionary<string, RandomNumber> numbersDict = new Dictionary<string, RandomNumber>();

    void Awake() {
        if(Core.loadingGame == true) {
            return;
        }
        if (Core.mainMenu == false) {
            init();
        }
    }
    public void init() {
        for(int i = 0; i < numbers.Count;i ++) {
            // Upper bounds are exclusive, so 2 digits gives 10 to 99. A digit count outside 1 to 5
            // keeps the entry's existing number.
            if(numbers[i].digits == 1) {
                numbers[i].number = Random.Range(0, 10);
            }
            if (numbers[i].digits == 2) {
                numbers[i].number = Random.Range(10, 100);
            }
            if (numbers[i].digits == 3) {
                numbers[i].number = Random.Range(100, 1000);
            }
            if (numbers[i].digits == 4) {
                numbers[i].number = Random.Range(1000, 10000);
            }
            if (numbers[i].digits == 5) {
                numbers[i].number = Random.Range(10000, 100000);
            }

            // A duplicate id makes Dictionary.Add throw.
            numbersDict.Add(numbers[i].id, numbers[i]);
        }
    }

    [System.Serializable]
    public class RandomNumber {
        public string id;
        public int digits;
        public int number;
    }

    public class SaveState {
        public List<RandomNumber> numbers = new List<RandomNumber>();

        public SaveState() { }

        public SaveState(RandomNumberGenerator gen) {
            // The list is new, but its entries are the same RandomNumber objects as the
            // generator's.
            numbers = new List<RandomNumber>(gen.numbers);
        }

        public void loadValues(RandomNumberGenerator gen) {
            // Cleared first so that ids already added by init do not collide.
            gen.numbersDict.Clear();
            gen.numbers = new List<RandomNumber>(numbers);

            for (int i = 0; i < gen.numbers.Count; i++) {
                gen.numbersDict.Add(gen.numbers[i].id, gen.numbers[i]);
            }
        }
    }
}
