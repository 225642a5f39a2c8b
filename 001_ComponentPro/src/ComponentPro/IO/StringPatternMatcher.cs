// The wildcard matcher the search conditions call StringPatternMatcher is NameMatcher.
global using StringPatternMatcher = NameMatcher;
