// Stand-in for the product's Content Analyzer server: classifier training and training data sets, one analyzer per listening port.
ContentAnalyzer.Listener.Build(args).Run();
