// LogManager names the filter type LogColor (its entries also give the console colour).
global using LogColor = LogFilterType;
