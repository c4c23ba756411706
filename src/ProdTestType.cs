// The A/B product tests; each one needs an InitTest call in ProductTester.
public enum ProdTestType { ExampleTest }
