/*
 * Assigns each ProdTestType one of three weighted variants and stores the choice in PlayerPrefs
 * under the enum name, so it stays fixed across runs. The resolved value is kept in a dictionary
 * that Test reads. The constructor initialises every test and throws if any enum value was left
 * without one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ProductTester {
    private Dictionary<ProdTestType, int> test;
    public ProdTestType[] ActiveTests;

    public ProductTester(ProdTestType[] activeTests = null) {
        this.ActiveTests = activeTests;
        this.test = new Dictionary<ProdTestType, int>();
        
        // Initialize all tests. Missing initializations will trigger an exception.
        // To add a new test, just add a line of code here.
        InitTest(ProdTestType.ExampleTest, 1.0f, 0.0f, 0.0f);

        foreach (ProdTestType type in Enum.GetValues(typeof(ProdTestType))) {
            if (!this.test.ContainsKey(type)) {
                throw new ArgumentException("Missing Initialization for test: " + type);
            }
        }
    }
    
    private string GetKeyName(ProdTestType type) {
        return type.ToString();
    }

    /// <summary>
    /// The weights need not sum to 1; they are only compared against a draw from 0..sum. A negative
    /// weight throws.
    /// </summary>
    private void InitTest(ProdTestType type, float prob0, float prob1 = 0.0f, float prob2 = 0.0f) {
        var probs = new float[]{prob0, prob1, prob2};
        float sum = 0;
        foreach (float pr in probs) {
            if (pr < 0.0f) {
                throw new ArgumentException("Negative probabilities found in test: " + type);                
            }
            sum += pr;
        }
        
        string playerPrefsTestName = GetKeyName(type);
        if (!PlayerPrefs.HasKey(playerPrefsTestName)) {
            // generate new random value
            float value = UnityEngine.Random.Range(0.0f, sum);
            int chooseIndex = -1;
            for (int i = 0; i < probs.Length; i++) {
                float pr = probs[i];
                if (pr >= 0f && (value <= pr)) {
                    chooseIndex = i;
                    break;
                } else {
                    value -= pr;
                }
            }

            if (chooseIndex == -1) {
                throw new ArgumentException("I have a bug");
            }

            PlayerPrefs.SetInt(playerPrefsTestName, chooseIndex);
        }
        
        int intValue = PlayerPrefs.GetInt(playerPrefsTestName);
        // A stored index on a zero-weight variant moves forward around the three slots to the next
        // one with weight: stored 1 with weights 1, 0, 0 goes 1, 2, 0 and settles on 0.
        // ExampleTest therefore always resolves to 0.
        for (; probs[intValue] == 0; intValue = (intValue + 1) % probs.Length);
        
        this.test[type] = intValue;
        Debug.Log("Test value for " + type + ": " + intValue);
    }

    /// <summary>
    /// Every enum value is guaranteed a key by the constructor's check.
    /// </summary>
    public int Test(ProdTestType type)
    {
        return this.test[type];
    }
    
    /// <summary>
    /// Only PlayerPrefs changes; this instance keeps its values, and a later ProductTester reads
    /// the 1 and applies the zero-weight skip to it.
    /// </summary>
    public void ActivateAll() {
        foreach (ProdTestType type in Enum.GetValues(typeof(ProdTestType))) {
            PlayerPrefs.SetInt(GetKeyName(type), 1);
        }
    }
}
