/*
 * Stores an int split across two fields by complementary bit masks, and converts implicitly to and
 * from int. Each operator rebuilds plain ints, does ordinary int arithmetic and splits the result
 * again. For example, 6 is stored as parts 2 and 4, and 2 | 4 rebuilds 6.
 */
using UnityEngine;

[System.Serializable]
public struct SInt
{
    public SInt(int val)
    {
        m_Part0 = (int)(val & mask0);
        m_Part1 = (int)(val & mask1);
    }

    int m_Part0;
    int m_Part1;

    static uint mask0 = 0xAAAAAAAA;
    static uint mask1 = 0x55555555;    

    public override string ToString()
    {
        int val = this;
        return string.Format("{0}", val);
    }

    static public implicit operator int(SInt a){
        int val = a.m_Part0 | a.m_Part1;
        return val;
    }

    static public implicit operator SInt(int a){
        return new SInt(a);
    }

    // In case for type consistency we need it...
    static public SInt operator+(SInt a, SInt b) {
        int valA = a;
        int valB = b;

        int sum = valA + valB;
        
        return new SInt(sum);
    }

    static public SInt operator+(SInt a, int b) {
        int valA = a;
        
        int sum = valA + b;
        
        return new SInt(sum);
    }

    static public SInt operator++(SInt a) {
        int val = a;
        return new SInt(val + 1);
    }

    static public SInt operator-(SInt a, SInt b) {
        int valA = a;
        int valB = b;

        int sum = valA - valB;
        
        return new SInt(sum);
    }  

    static public SInt operator*(SInt a, SInt b) {
        int valA = a;
        int valB = b;

        int sum = valA * valB;
        
        return new SInt(sum);
    }

    static public SInt operator/(SInt a, SInt b) {
        int valA = a;
        int valB = b;

        // Integer division truncates toward zero, and a zero divisor throws DivideByZeroException.
        int sum = valA / valB;
        
        return new SInt(sum);
    }

    /// <summary>
    /// Equality compares the rebuilt ints, so it agrees with comparing the values as int.
    /// </summary>
    static public bool operator==(SInt a, SInt b) {
        int valA = a;
        int valB = b;
        return valA == valB;
    }

    static public bool operator!=(SInt a, SInt b) {
        int valA = a;
        int valB = b;
        return !(valA == valB);
    }
}
