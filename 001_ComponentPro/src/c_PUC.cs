/*
 * Finds repeated byte sequences for Deflate-style compression and turns input into integer tokens.
 * Input is copied into a sliding window, and three-byte rolling hashes index earlier positions
 * through hashHead and prevChain. Each step emits either a literal byte or a length/distance pair,
 * counting symbol frequencies and extra bits as it goes. FillWindow feeds the window for both
 * FindMatches and SkipInput. Position, lookahead and the hash state persist between calls, so
 * successive calls continue one stream.
 */
using System;
internal partial class c_PUC 
{ 
    /// <summary>
    /// Indexed by window position; each entry keeps the hashHead value it replaced, linking
    /// positions that share a hash into a chain.
    /// </summary>
    private int[] prevChain; 
    private int compressionLevel; 
    private int lookahead; 
    private int goodLength; 
    private int maxLazyLength; 
    private int niceLength; 
    private int insertHash; 
    private readonly int hashSize; 
    /// <summary>
    /// Head of each hash chain, stored as an absolute position (window position plus positionBase).
    /// </summary>
    private readonly int[] hashHead; 
    private readonly int hashMask; 
    private readonly int hashShift; 
    private readonly int windowSize; 
    private int maxChain; 
    private int windowMask; 
    private int minLookahead; 
    private int position; 
    private int positionBase; 
    private bool deflate64; 
    private byte[] window; 
    private int windowBufferSize; 
    public c_PUC(bool useDeflate64, int hashBits, int windowBits, int level)
    { 
        windowSize = 1 << windowBits; 
        c_WXC = level; 
        c_XXC = useDeflate64; 
        hashSize = 1 << hashBits; 
        hashMask = hashSize - 1; 
        hashHead = new int[hashSize]; 
        // Three shifts cover hashBits, so a byte falls out of the masked hash after three steps;
        // for hashBits 15 the shift is 5, and a byte moves through shifts 0, 5 and 10 and is
        // masked out at 15.
        hashShift = (hashBits - 1) / 3 + 1; 
    } 
    public int FindMatches(byte[] input, int offset, int count, int[] tokens, int tokenIndex, int[] literalFrequencies, int[] distanceFrequencies, ref int extraBits) 
    { 
        int start = tokenIndex; 
        FillWindow(input, ref offset, ref count); 
        // Primes the rolling hash with the two bytes at position; the third byte is mixed in when
        // each position is hashed.
        if (lookahead >= 3) { insertHash = (window[position] << hashShift) ^ window[position + 1]; }
        while (true)
        { 
            if (lookahead <= minLookahead)
            { 
                if (count > 0)
                    FillWindow(input, ref offset, ref count); 
                else if (position + minLookahead >= windowBufferSize) { c_G3C(); } 
                if (lookahead == 0) break; 
            } 
            if (lookahead >= 3) 
            { 
                int distance = 0; 
                int length = 2; 
                if (c_H3C(maxChain, ref distance, ref length)) 
                { 
                    int advance = length; 
                    // Lazy matching: for a short match, one byte later is tried before the first
                    // match is committed.
                    if (length <= maxLazyLength && length < lookahead) 
                    { 
                        position++; 
                        lookahead--; 
                        advance--; 
                        // Uses a quarter of the chain when the first match already reaches
                        // goodLength; if this search succeeds, the skipped byte becomes a literal
                        // and the newer match is used.
                        if (c_H3C(length >= goodLength ? maxChain >> 2 : maxChain, ref distance, ref length)) 
                        { 
                            advance = length; 
                            byte literal = window[position - 1]; 
                            tokens[tokenIndex++] = literal; 
                            literalFrequencies[literal]++; 
                        } 
                    } 
                    int insertPos = position; 
                    position += advance;
                    lookahead -= advance;
                    // Stops inserting where fewer than three bytes remain to hash.
                    int end = lookahead >= 2 ? position : position - 2 + lookahead;
                    if (compressionLevel > 3 || advance <= 16)
                    { }
                    else
                    { 
                        var level = compressionLevel;
                        switch(level) {                          
                            case 1: insertPos = end - 4; break;
                            case 2: insertPos = end - Math.Min(16, advance >> 1); break;
                            case 3: insertPos = end - Math.Min(32, advance >> 1); break;
                        }
                        // Rebuilds the hash from the two bytes after insertPos, so the loop's
                        // rolling update gives each inserted position its three-byte hash.
                        insertHash = (window[insertPos + 1] << hashShift) ^ window[insertPos + 2]; 
                    } 
                    while ((insertPos = insertPos + 1) < end)
                    { 
                        insertHash = ((insertHash << hashShift) ^ window[insertPos + 2]) & hashMask; 
                        prevChain[insertPos] = hashHead[insertHash]; 
                        hashHead[insertHash] = insertPos + positionBase; 
                    } 
                    // Deflate64 encodes these lengths as code 285 followed by length-3 in 16 extra
                    // bits.
                    if (length >= 258 && deflate64)
                    { 
                        tokens[tokenIndex++] = 285; 
                        literalFrequencies[285]++; 
                        tokens[tokenIndex++] = length - 3;
                        extraBits = extraBits + 16;
                    }
                    else 
                    { 
                        // A match writes four tokens: length code, length extra, distance code,
                        // distance extra.
                        int lengthCode = c_UYC[length]; 
                        tokens[tokenIndex++] = lengthCode; 
                        literalFrequencies[lengthCode]++; 
                        lengthCode -= 257; 
                        tokens[tokenIndex++] = length - c_R3C[lengthCode];
                        extraBits = extraBits + c_NXC[lengthCode];
                    } 
                    // Distances above 256 share a table entry per 128; distance 1000 uses index
                    // 255 + (999 >> 7) = 262.
                    int distanceCode = distance <= 256 ? c_TYC[distance] : c_TYC[255 + ((distance-1) >> 7)]; 
                    tokens[tokenIndex++] = distanceCode; 
                    distanceFrequencies[distanceCode]++; 
                    tokens[tokenIndex++] = distance - c_Q3C[distanceCode];
                    extraBits = extraBits + c_QXC[distanceCode];
                    continue; 
                } 
            } 
            byte by = window[position++]; 
            tokens[tokenIndex++] = by; 
            literalFrequencies[by]++; 
            lookahead--; 
        } 
        // Returns the number of tokens written, not the number of input bytes consumed.
        return tokenIndex - start; 
    } 
    private void FillWindow(byte[] input, ref int offset, ref int count) 
    { 
        if (position >= windowBufferSize - minLookahead) { c_G3C(); } 
        int fillStart = position + lookahead; 
        // Copies only what fits after the bytes already waiting, so callers loop while count is
        // positive.
        int copied = Math.Min(count, windowBufferSize - fillStart); 
        Array.Copy(input, offset, window, fillStart, copied); 
        offset += copied; 
        count -= copied; 
        lookahead += copied; 
    } 
    public void SkipInput(byte[] input, int offset, int count) 
    { 
        while (count > 0) 
        { 
            FillWindow(input, ref offset, ref count); 
            // Skipped bytes move position forward without being hashed or emitted.
            position += lookahead; 
            lookahead = 0; 
        } 
    } 
} 
