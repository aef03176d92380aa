/*
 * Turns a text string into Morse code audio, written as 8-bit mono samples through a
 * WaveWriter8Bit at 12000 samples per second. GenerateCwWavFile first sets volume, ramp softness
 * and the time limit, then has GenerateElements, GenElem and GenElBuff render five reusable
 * buffers: dit, dah, element gap, character gap and word gap. It then walks the text, and
 * GenerateCharacter maps each character to a sequence of those elements, which AddElem and
 * CopyElToStream replay from the buffers into the writer. Word events fire as each word ends,
 * status events fire at start and finish, and Close or Dispose closes the writer.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Windows.Forms;


namespace CW_Forever
{
    /// <summary>
    /// Keeps one writer for its whole life. GenerateCwWavFile can be called more than once on an
    /// instance: each call re-renders the element buffers from its own arguments and keeps writing
    /// to the same writer.
    /// </summary>
    public class CW_FOREVER : IDisposable
    {// Generates a wav file based on a string of characters

        /// <summary>
        /// Receives the finished word and the running character count, which includes spaces. The
        /// word is empty when two spaces are adjacent.
        /// </summary>
        public delegate void WordGenHandler(CW_FOREVER cwf, string word, int count);    // Generate the next word
        /// <summary>
        /// Receives a status text and a time in whole seconds. The time is 0 for the start message
        /// and the recording length for the finish message.
        /// </summary>
        public delegate void StatusHandler(CW_FOREVER cwf, string status, int nRecordTime);    // Generate Final Recording Time
        /// <summary>
        /// Holds the prerendered dit tone; the next four hold the dah tone and the element,
        /// character and word gaps. They contain samples only after GenerateElements has run.
        /// </summary>
        private static MemoryStream _mStreamDit;
        private static MemoryStream _mStreamDah;
        private static MemoryStream _mStreamElSpace;
        private static MemoryStream _mStreamChSpace;
        private static MemoryStream _mStreamSpace;

        /// <summary>
        /// Receives every sample the class produces; it is created once in the constructor and
        /// closed by Close.
        /// </summary>
        private readonly WaveWriter8Bit _writer;
        /// <summary>
        /// At 12000 samples per second this is 12000 * 9 / 20 = 5400 samples. The multiply comes
        /// before the divide, so integer truncation loses nothing here.
        /// </summary>
        private readonly int _samplesPerTone;
        private readonly int _samplesPerPause;

        /// <summary>
        /// Peak tone amplitude, added to the 128 midpoint. It stays within 0 to 127 when the volume
        /// percent is 0 to 100, which keeps every sample inside a byte.
        /// </summary>
        private int _Volume;
        #region "Event Declaration"
        public event WordGenHandler _eventWordGenerated;    // Create a Word Generated Event and
        public event StatusHandler _eventStatus;            // Create a Status Genarated Event
        #endregion

        /// <summary>
        /// Passes true for closeUnderlyingStream to the full constructor.
        /// </summary>
        public CW_FOREVER(Stream output) : this(output, true) { }

        private string _CurrentWord = "";
        private string _LastWord = "";
        /// <summary>
        /// Counts every character examined, spaces included. Nothing in this class resets it, so it
        /// keeps growing across calls on the same instance.
        /// </summary>
        private int _CharCount;
        /// <summary>
        /// Length limit in samples, where 0 means no limit. GenerateCwWavFile tests it only when it
        /// reaches a space.
        /// </summary>
        private int _MaxTime;
        /// <summary>
        /// Drives both the writer's rate and all timing math. Field initializers run before the
        /// constructor body, so this is already 12000 when the writer is created.
        /// </summary>
        private int _SampleRate = 12000;
        /// <summary>
        /// Sets the tone ramp length at 10 + 10 * softness samples, so the default of 1 gives 20.
        /// </summary>
        private int _CwSoftness = 1;
        /// <summary>
        /// Whole seconds of audio written, as measured at the end of the last GenerateCwWavFile
        /// call.
        /// </summary>
        private int _RecordTime;      // Store record time
        public CW_FOREVER(Stream output, bool closeUnderlyingStream)
        {
            // Hands closeUnderlyingStream straight to the writer. The writer has to exist before
            // the two sample counts below, because they read its SampleRate.
            _writer = new WaveWriter8Bit(output, _SampleRate, false, closeUnderlyingStream);

            // There are 2 dots per second, so samples (assuming 12Khz) * 0.45 should do it!
            _samplesPerTone = _writer.SampleRate * 9 / 20;

            // 12000 / 20 equals 600 samples (or 50ms)
            _samplesPerPause = _writer.SampleRate / 20;

            // The fields are static, so constructing any instance replaces the buffers that every
            // instance copies from. Each GenerateCwWavFile call refills them before use.
            _mStreamDit = new MemoryStream();
            _mStreamDah = new MemoryStream();
            _mStreamElSpace = new MemoryStream();
            _mStreamChSpace = new MemoryStream();
            _mStreamSpace = new MemoryStream();
            // 12000 * 5 * 60 = 3,600,000 samples. Every GenerateCwWavFile call overwrites this
            // from its nMaxTime argument.
            _MaxTime = _SampleRate * 5 * 60;	// Default to 5 minutes
            _RecordTime = 0;
        }

        /// <summary>
        /// Renders theString as Morse audio. dFreq is the tone in hertz, and dWPM sets the dit and
        /// dah lengths and the gap inside a character. dFwWPM sets the gaps between characters and
        /// words, and nWordSpacing is how many word gaps each space emits. nVolume is a percent,
        /// nMaxTime is in minutes (0 or less means no limit), and nCwSoftness widens the tone
        /// ramps. Both speeds must be above zero because they divide the dit length.
        /// </summary>
        public void GenerateCwWavFile(string theString, double dFreq, double dWPM, double dFwWPM, int nWordSpacing, int nVolume, int nMaxTime, int nCwSoftness)
        {// THE method to call...
            
            // Uses integer math: nVolume 50 gives 127 * 50 / 100 = 63. Volume and softness must be
            // set before GenerateElements below, because the tone buffers are rendered from them.
            _Volume = 127 * nVolume / 100;                      // calculate the local share of volume
            _CwSoftness = nCwSoftness;                          // set CwSoftness
            if (nMaxTime > 0)
            {                    // Set _MaxTime accordingly

                // For example, 10 minutes gives 12000 * 60 * 10 = 7,200,000 samples.
                _MaxTime = _SampleRate * 60 * nMaxTime;
            }
            else
            {                                     // Infinite duration (ignore time Limit)
                _MaxTime = 0;
            }
            // Rebuilds all five buffers for this call's frequency, speeds, volume and softness. If
            // this did not run first, AddElem would copy empty or stale streams.
            GenerateElements(dFreq, dWPM, dFwWPM);              // Generate the required Elements

            // Clears the word being assembled; _CharCount is left running.
            _CurrentWord = "";
            if (_eventStatus != null) _eventStatus(this, "START: Generate CW .WAV File!",0);

            // Each character is counted, then added to the current word or closes it. A space is
            // also checked against the limit, and then the character is rendered.
            for (int pos = 0; pos < theString.Length; pos++)
            {// Generate all the required characters
                _CharCount++;
                if (theString[pos] == ' ')
                {
                    // A space ends the word. Two spaces in a row report an empty word.
                    _LastWord = _CurrentWord;               // Save the current word

                    if (_eventWordGenerated != null)
                        _eventWordGenerated(this, _LastWord, _CharCount);   // Send out the Word Generated event
                    _CurrentWord = "";                      // Re-init the word
                }
                else
                {
                    _CurrentWord = _CurrentWord + theString[pos];   // Assemble the word
                }
                // The limit is tested only at spaces, and before the space is rendered, so a word
                // that crosses the limit is still finished. The space that trips the limit is not
                // rendered, but its word has already been reported above.
                if (theString[pos] == ' ' && _MaxTime > 0 && _writer.GetStreamPos() > _MaxTime)
                    break;
                GenerateCharacter(theString[pos], dFreq, dWPM, dFwWPM, nWordSpacing);   // Generate the Character
            }
            // Ends the output with a word gap. This gap also covers the space skipped when the
            // loop broke at the limit.
            GenerateCharacter(' ', dFreq, dWPM, dFwWPM, nWordSpacing);  // Just to play it super safe
            // The cast applies to the position before dividing, and integer division truncates: a
            // position of 3,605,000 gives 300 seconds.
            _RecordTime = (int)_writer.GetStreamPos()/_SampleRate;      // Store Record Time
            // Takes whatever followed the last space. If the text ended in a space, or the loop
            // broke at the limit, this is an empty string.
            _LastWord = _CurrentWord;
            // Last Word Assembled
            if (_eventWordGenerated != null)
                _eventWordGenerated(this, _LastWord, _CharCount);       // Send out the Word Generated event

            if (_eventStatus != null) _eventStatus(this, "DONE: Generating  CW .WAV File!", _RecordTime);
        }
        /// <summary>
        /// Writes one character as a run of elements. A space writes only word gaps and returns.
        /// Any other character first gets a character gap, then its pattern, with one element gap
        /// between each pair of dits or dahs.
        /// </summary>
        private void GenerateCharacter(char theChar, double dFreq, double dWPM, double dFwWPM, int nWordSpace)
        {// Generate the audio for 1 character
            if (theChar == ' ')
            {           // Word Space
                // nWordSpace 1 writes one SPACE of 4 Farnsworth dits. nWordSpace 2 writes SPACE,
                // SPACE, CHAR_SPACE, which is 4 + 4 + 3 = 11 dits. A value of 0 or less writes
                // nothing at all.
                for (int i = 1; i <= nWordSpace; i++)
                {// i.e. 2 Word Spaces means 1 before and 1 after
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.SPACE);

                    if (i > 1)
                    {// Add character Spacing between each Word Space
                        AddElem(dFreq, dWPM, dFwWPM, ELEM.CHAR_SPACE);
                    }
                }
                return; // Exit
            }
            // All character spacing
            AddElem(dFreq, dWPM, dFwWPM, ELEM.CHAR_SPACE);

            // Matches only uppercase letters, digits and the listed punctuation. Lowercase letters
            // fall to the default and give silence, so text has to be uppercased before it reaches
            // here.
            switch (theChar)
            {// Handle the individual character by sue of a table...

                // No pattern begins or ends with a gap. The gaps around a character come from the
                // CHAR_SPACE written above and from the next character's own leading gap.
                case 'A':
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DIT);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DAH);
                    break;
                case 'B':
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DAH);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DIT);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DIT);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DIT);
                    break;
                case 'C':
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DAH);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DIT);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DAH);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DIT);
                    break;
                case 'D':
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DAH);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DIT);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DIT);
                    break;
                case 'E':
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DIT);
                    break;
                case 'F':
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DIT);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DIT);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DAH);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DIT);
                    break;
                case 'G':
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DAH);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DAH);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DIT);
                    break;
                case 'H':
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DIT);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DIT);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DIT);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DIT);
                    break;
                case 'I':
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DIT);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DIT);
                    break;
                case 'J':
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DIT);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DAH);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DAH);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DAH);
                    break;
                case 'K':
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DAH);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DIT);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DAH);
                    break;
                case 'L':
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DIT);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DAH);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DIT);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DIT);
                    break;
                case 'M':
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DAH);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DAH);
                    break;
                case 'N':
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DAH);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DIT);
                    break;
                case 'O':
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DAH);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DAH);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DAH);
                    break;
                case 'P':
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DIT);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DAH);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DAH);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DIT);
                    break;
                case 'Q':
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DAH);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DAH);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DIT);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DAH);
                    break;
                case 'R':
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DIT);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DAH);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DIT);
                    break;
                case 'S':
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DIT);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DIT);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DIT);
                    break;
                case 'T':
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DAH);
                    break;
                case 'U':
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DIT);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DIT);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DAH);
                    break;
                case 'V':
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DIT);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DIT);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DIT);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DAH);
                    break;
                case 'W':
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DIT);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DAH);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DAH);
                    break;
                case 'X':
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DAH);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DIT);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DIT);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DAH);
                    break;
                case 'Y':
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DAH);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DIT);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DAH);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DAH);
                    break;
                case 'Z':
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DAH);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DAH);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DIT);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DIT);
                    break;
                case '0':
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DAH);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DAH);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DAH);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DAH);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DAH);
                    break;
                case '1':
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DIT);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DAH);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DAH);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DAH);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DAH);
                    break;
                case '2':
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DIT);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DIT);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DAH);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DAH);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DAH);
                    break;
                case '3':
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DIT);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DIT);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DIT);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DAH);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DAH);
                    break;
                case '4':
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DIT);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DIT);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DIT);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DIT);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DAH);
                    break;
                case '5':
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DIT);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DIT);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DIT);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DIT);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DIT);
                    break;
                case '6':
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DAH);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DIT);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DIT);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DIT);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DIT);
                    break;
                case '7':
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DAH);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DAH);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DIT);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DIT);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DIT);
                    break;
                case '8':
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DAH);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DAH);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DAH);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DIT);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DIT);
                    break;
                case '9':
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DAH);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DAH);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DAH);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DAH);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DIT);
                    break;
                case '.':
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DIT);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DAH);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DIT);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DAH);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DIT);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DAH);
                    break;
                case ',':
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DAH);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DAH);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DIT);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DIT);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DAH);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DAH);
                    break;
                case '?':
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DIT);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DIT);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DAH);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DAH);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DIT);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DIT);
                    break;
                case '/':
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DAH);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DIT);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DIT);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DAH);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DIT);
                    break;
                case '\'':
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DIT);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DAH);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DAH);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DAH);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DAH);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DIT);
                    break;
                case '!':
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DAH);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DIT);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DAH);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DIT);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DAH);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DAH);
                    break;
                case ':':
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DAH);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DAH);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DAH);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DIT);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DIT);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DIT);
                    break;
                case ';':
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DAH);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DIT);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DAH);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DIT);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DAH);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DIT);
                    break;
                case '-':
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DAH);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DIT);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DIT);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DIT);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DIT);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DAH);
                    break;
                case '_':
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DIT);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DIT);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DAH);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DAH);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DIT);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DAH);
                    break;
                case '"':
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DIT);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DAH);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DIT);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DIT);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DAH);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DIT);
                    break;
                case '(':
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DAH);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DIT);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DAH);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DAH);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DIT);
                    break;
                case ')':
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DAH);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DIT);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DAH);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DAH);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DIT);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DAH);
                    break;
                case '=':
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DAH);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DIT);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DIT);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DIT);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.ELEM_SPACE);
                    AddElem(dFreq, dWPM, dFwWPM, ELEM.DAH);
                    break;
                // Nothing is added beyond the character gap already written.
                default://Any others, output nothing
                    break;
            }
        }
        
        /// <summary>
        /// Has one value per prerendered buffer; AddElem and GenElem each map every value to the
        /// same stream.
        /// </summary>
        private enum ELEM { DIT, DAH, ELEM_SPACE, CHAR_SPACE, SPACE }
        /// <summary>
        /// Only theElem affects the result. Frequency and speeds were already baked into the
        /// buffers by GenElem, so the other arguments change nothing here. A value outside the five
        /// writes nothing.
        /// </summary>
        private void AddElem(double dFrequency, double dWPM, double dFwWPM, ELEM theElem)
        {// Writes the seleted memory stream to the output stream
            if (theElem == ELEM.DAH)
            {//DAH
                CopyElToStream(_mStreamDah);
                return;
            }
            if (theElem == ELEM.DIT)
            {// DIT
                CopyElToStream(_mStreamDit);
                return;
            }
            if (theElem == ELEM.ELEM_SPACE)
            {// Element Space
                CopyElToStream(_mStreamElSpace);
                return;
            }
            if (theElem == ELEM.CHAR_SPACE)
            {// Character spacing
                CopyElToStream(_mStreamChSpace);
                return;
            }
            if (theElem == ELEM.SPACE)
            {// Pure space
                CopyElToStream(_mStreamSpace);
                return;
            }
        }


        /// <summary>
        /// Every element of a kind replays the same buffer. After GenElBuff fills a MemoryStream,
        /// its position sits at the end, so it is rewound before each copy.
        /// </summary>
        private void CopyElToStream(Stream stream)
        {
            stream.Position = 0;                        // Ensure we're at the begining VERY IMPORTANT
            _writer.CopyToStream(stream);               // Copy it to the correct Stream
        }
        /// <summary>
        /// The order does not matter, because each kind fills only its own stream. All five are
        /// rebuilt, so none keeps samples from an earlier call's parameters.
        /// </summary>
        private void GenerateElements(double dFrequency, double dWPM, double dFwWPM)
        {// Just invoke generation of all possible elements
            GenElem(dFrequency, dWPM, dFwWPM, ELEM.DAH);
            GenElem(dFrequency, dWPM, dFwWPM, ELEM.DIT);
            GenElem(dFrequency, dWPM, dFwWPM, ELEM.ELEM_SPACE);
            GenElem(dFrequency, dWPM, dFwWPM, ELEM.CHAR_SPACE);
            GenElem(dFrequency, dWPM, dFwWPM, ELEM.SPACE);
            return;
        }
        /// <summary>
        /// Fills stream with dDuration samples: either silence at 128, or a sine tone at _Volume
        /// with a linear fade in and fade out. The loop runs while i &lt; dDuration, so a
        /// fractional length rounds up: 1.2 / 13 * 12000 = 1107.7 gives 1108 samples.
        /// </summary>
        private void GenElBuff(bool bSpace, double dDuration, double dFrequency, Stream stream)
        {// Generate buffers of CW data - based on frequqency, DIT/DAH and (WPM/FWWPM)
            // For example, 12000 / 600 Hz = 20 samples per sine period.
            double dSamplesPerCycle = _writer.SampleRate / dFrequency;
            stream.SetLength(0);                        // Rebuild the buffer, dropping the previous call's samples
            Sample8Bit sample = new Sample8Bit(false);  // Not stereo
            // 128 is the zero level of unsigned 8-bit PCM, so writing it produces silence.
            sample.LeftChannel = 128;           // To provide a bit smoother reeception
            // When set to true, every written sample value is appended to WaveData.csv in the
            // working directory, one value per line.
            bool bDumpToFile = false;
            StreamWriter sw = null;
            if (bDumpToFile)
            {// Just if you need to view raw WAV data
                sw = new StreamWriter("WaveData.csv", true);   // Open in Append mode
            }
            if (bSpace)
            {// No audio... just spacing...
                for (int i = 0; i < dDuration; i++)
                {
                    stream.WriteByte(sample.LeftChannel);   // Silence
                    if (sw != null)
                    {
                        sw.WriteLine(sample.LeftChannel.ToString());
                    }
                }
            }
            else
            {// An actual sine wave
                // Softness 1 gives 20 samples, which at 600 Hz is one full sine cycle at each end
                // of the tone.
                double dRampLength = 10 + _CwSoftness*10;         // Calculate the ramp length based on _CwSoftness
                for (int i = 0; i < dDuration; i++)
                {// First/Last samples (dRampLength) are ramped - providing a quick shape for start/end of tone
                    double dSample;                             // calculate dSample here
                    // Sample i is scaled by i / dRampLength, running from 0 at i = 0 to 19/20 at i
                    // = 19 with the default ramp. This test comes first, so in a tone shorter than
                    // two ramps, any sample that meets both conditions uses this rising branch.
                    if (i < dRampLength)
                    {// Ramp the wave up at the beginning
                        double dRatio = i / dRampLength;
                        // The phase comes from i alone, so every buffer starts at phase 0 no
                        // matter how the previous buffer ended.
                        dSample = Math.Sin(i / dSamplesPerCycle * 2 * Math.PI) * _Volume;
                        sample.LeftChannel = (byte)(dRatio * dSample + 128);
                    }
                    else if (i > dDuration - dRampLength)
                    {// Ramp the wave back down at the end
                        // The scale falls toward 0 at the end. For a 720-sample dit with a
                        // 20-sample ramp, i = 701 gives 19/20 and i = 719 gives 1/20.
                        double dRatio = (dDuration-i)/ dRampLength;
                        dSample = Math.Sin(i / dSamplesPerCycle * 2 * Math.PI) * _Volume;
                        sample.LeftChannel = (byte)(dRatio * dSample + 128);
                    }
                    else
                    {// Full level...
                        dSample = Math.Sin(i / dSamplesPerCycle * 2 * Math.PI) * _Volume;
                        // With _Volume at most 127 the sum stays between 1 and 255. The byte cast
                        // drops the fraction.
                        sample.LeftChannel = (byte)(dSample + 128);
                    }
                    if (sw!=null)
                    {// Debug to file
                        sw.WriteLine(sample.LeftChannel.ToString());
                    }
                    stream.WriteByte(sample.LeftChannel);     // Audio - Uses external _Volume
                }
            }
            // Closing the debug writer flushes the lines it appended.
            if (sw!=null)
            {
                sw.Close();
            }
        }
     
        /// <summary>
        /// Converts speeds to sample counts using a dit of 1.2 / WPM seconds. At 20 WPM a dit is
        /// 0.06 * 12000 = 720 samples and a dah is 2160. Tones and the element gap use dWPM; the
        /// character and word gaps use dFwWPM.
        /// </summary>
        private void GenElem(double dFrequency, double dWPM, double dFwWPM, ELEM theElem)
        {// Generate the audio buffer for the selected Element
            double dDefaultDit = 1.2 / dWPM * _SampleRate;     // WPM - each dit is 60/WPM/50 seconds
            double dDefaultFwDit = 1.2 / dFwWPM * _SampleRate;     // Fwd WPM - each dit is 60/WPM/50 seconds
            if (theElem == ELEM.DAH)
            {
                // A dah is three dits at character speed.
                GenElBuff(false, dDefaultDit * 3, dFrequency, _mStreamDah);
                return;
            }
            if (theElem == ELEM.DIT)
            {
                GenElBuff(false, dDefaultDit, dFrequency, _mStreamDit);
                return;
            }
            if (theElem == ELEM.ELEM_SPACE)
            {
                // The gap inside a character is one dit at character speed, not at the Farnsworth
                // speed.
                GenElBuff(true, dDefaultDit, dFrequency, _mStreamElSpace);
                return;
            }
            if (theElem == ELEM.CHAR_SPACE)
            {
                // At a Farnsworth speed of 10 WPM, one gap dit is 1440 samples, so this gap is
                // 4320 samples.
                GenElBuff(true, dDefaultFwDit * 3, dFrequency, _mStreamChSpace);
                return;
            }
            if (theElem == ELEM.SPACE)
            {
                // Four Farnsworth dits make 5760 samples at 10 WPM. The next character's own 3-dit
                // gap brings the total between words to 7 dits.
                GenElBuff(true, dDefaultFwDit * 4, dFrequency, _mStreamSpace);
                return;
            }
        }
        /// <summary>
        /// Releases only the writer; the shared static buffers are left as they are.
        /// </summary>
        public void Close()
        {
            if (_writer != null)
            {
                _writer.Close();
            }
        }

        /// <summary>
        /// When disposing is false nothing is released. When it is true, the writer is closed
        /// through Close.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Close();
            }
        }
        /// <summary>
        /// Runs the disposing path, then tells the runtime to skip finalization for this object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }// end class
}
