/*
 * Reveals destWriteText one letter at a time on a tk2dTextMesh, using real time so the pace
 * ignores time scale. initialize resets the counters and starts writing. Update then calls
 * nextLetter whenever writeSpeed seconds have passed. After the last letter, onFinishWriting
 * records the time. For dialogue text, Update waits dialogueCallbackInterval, notifies the
 * dialogue window, and removes this component. formattedText separately wraps long text by
 * inserting line breaks.
 */
using UnityEngine;

public class WritingText : MonoBehaviour {
	public tk2dTextMesh textMesh;
	public Transform parentTransform;
	public Vector3 offset;
	
	public string destWriteText;
	public int currentWriteLetter;
	public float lastTimeWrittenLetter;
	float writeSpeed = 0.025f;
	int maxLettersInLine = 50;
	public bool writing = false;
	public bool finishedWriting;
	public bool dialogueWindowText = false;
	public float dialogueCallbackInterval = 0.5f;
	
	float timeFinishedWriting;

    private void Awake()
    {
    }
	
    /// <summary>
    /// Модификация скорости печатания
    /// </summary>
    /// <param name="modifier"></param>
    public void modifyWriteSpeed(float modifier)
    {
        // writeSpeed is the delay between letters, so dividing it speeds writing up: a modifier of
        // 2 turns 0.025s into 0.0125s. The change accumulates across calls.
        writeSpeed /= modifier;
    }
	
	public void initialize () {
		currentWriteLetter = 0;
		lastTimeWrittenLetter = 0;
		// The commit, build and flag change happen only once, so repeated calls while writing just
		// restart the counters.
		if(this.writing == false) {
            textMesh.Commit();
			textMesh.ForceBuild();

            writing = true;
		}
	}
	
	void nextLetter() {
		currentWriteLetter++;
		// Finishing happens one tick after the full text is shown. With a 3-letter text, ticks 1
		// to 3 show the substrings and tick 4 calls onFinishWriting.
		if (currentWriteLetter > destWriteText.Length) {
			onFinishWriting();
		} else {
            textMesh.text = destWriteText.Substring(0, currentWriteLetter);

            // Показать
            GetComponent<UnityEngine.Renderer>().enabled = true;
		}
	}

    /// <summary>
    /// Форматирование и перенос текста
    /// </summary>
    /// <param name="sourceText"></param>
    public string formattedText( string sourceText )
    {
        string t = sourceText;
        int insertIndex = 0;
        int currWordStart = 0;
        for( int i = 0; i < sourceText.Length; i++ )
        {
            if( sourceText.Substring( i, 1 ) == " " )
            {
                // Line length is counted from currWordStart, the last wrap point. For example, a
                // space at i=48 followed by a 5-letter word gives 5+48-0=53>50, so "\n" goes right
                // after that space. insertIndex is bumped an extra time per inserted break to keep
                // it aligned with t.
                if( nextWord( i + 1, i + 1, sourceText ).Length + i - currWordStart > maxLettersInLine ) {insertIndex++; currWordStart = i; t = t.Insert(insertIndex,"\n");}
            }
            insertIndex++;
        }
        return t;
    }

	public void forceFinish() {
		 // Shows the whole text and removes only this component, so the dialogue callback in
		 // Update never fires.
		 this.textMesh.text = destWriteText.Substring(0, destWriteText.Length);
		 Object.Destroy(this);
	}
	
	string nextWord( int startId, int id, string sourceText ) {
		// Recursively walks forward until a space or the end of the string, returning the word
		// that starts at startId.
		if ( sourceText.Length > id && sourceText.Substring(id, 1) != " " ) return this.nextWord( startId, id+1, sourceText);
		return sourceText.Substring(startId, id - startId);
	}
	
	// Update is called once per frame
	void Update () {
		if(writing) {
			// A zero timestamp marks the first frame after initialize, so the text is cleared. The
			// first letter then appears immediately because the elapsed time since zero exceeds
			// writeSpeed.
			if (lastTimeWrittenLetter == 0) {
			    this.textMesh.text = string.Empty;
			} 
			if (Time.realtimeSinceStartup - lastTimeWrittenLetter > writeSpeed) {
				lastTimeWrittenLetter = Time.realtimeSinceStartup;
				nextLetter();
			}
		}
		// When dialogueWindowText is false, this check keeps passing every frame and the component
		// stays alive.
		if (finishedWriting == true && Time.realtimeSinceStartup - timeFinishedWriting > dialogueCallbackInterval) {
			if (dialogueWindowText == true) {
				Core.UI.dialogueWindow.finishedElement();
				Object.Destroy(this);
			}
		}
	}

    /// <summary>
    /// Окончание генерации текста
    /// </summary>
	void onFinishWriting() {
		writing = false; 
		finishedWriting = true;
		timeFinishedWriting = Time.realtimeSinceStartup;
	}
}
