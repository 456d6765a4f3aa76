/*
 * Command-line entry point that parses and validates options, sets up file logging and
 * post-processes every input VCF as a separate job. The jobs are handed to a job manager sized by
 * MaxThreads. Each job asks the shared Factory for a processor. It writes into the output folder
 * under the input's file name, or to a .tmp file beside the input that then replaces the original.
 * A failing job logs and rethrows, and in-place mode also removes its temporary file. Main logs
 * the outcome and total run time before ending.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using log4net;
using log4net.Config;
using Pepe.Utility;
using Pisces.Processing.Utility;

namespace Pepe
{
    public class Program
    {
        /// <summary>
        /// Separates the items of list arguments such as file lists, prior files and weighted score
        /// factors.
        /// </summary>
        private const char _delimiter = ',';

        public static void Main(string[] args)
        {
            // No arguments, or -help as the first argument, prints usage and exits without
            // validating anything.
            if (args.Length == 0 || args[0] == "-help")
            {
                PrintUsageInfo();
                return;
            }

            ILog logger = null;
            // Parse and Validate run before logging is set up, so their exceptions leave Main
            // without being logged.
            var options = Parse(args);
            options.Validate();

            var startTime = DateTime.Now;
            try
            {
                // Logs go to a PostProcessorLogs folder inside the output folder, or beside the
                // first input file when no output folder is given. VcfInputFiles is filled by this
                // point even when a folder was given, because Validate expands the folder.
                InitLogger(Path.Combine(string.IsNullOrEmpty(options.OutputFolder) ? Path.GetDirectoryName(options.VcfInputFiles.First()) : options.OutputFolder, "PostProcessorLogs"));
                logger = LogManager.GetLogger("Pepe");

                logger.Info("************** Start Variant Post Processor **************");
                logger.Info("Version: " + Assembly.GetExecutingAssembly().GetName().Version);
                logger.Info("Command line args: " + string.Join(" ", args));
                logger.Info("Execution Mode: " + options.Mode);

                // One Factory serves all jobs, so its calculator and priors are shared across the
                // jobs.
                var factory = new Factory(options);
                var jobManager = new JobManager(options.MaxThreads);
                var jobs = new List<IJob>();
                foreach (var vcfFile in options.VcfInputFiles)
                {
                    jobs.Add(new GenericJob(() =>
                    {
                        var error = false;
                        // Example: input /data/a.vcf with no output folder writes /data/a.vcf.tmp.
                        // With output folder /out it writes /out/a.vcf and leaves the input
                        // untouched.
                        var outputVcfFile = string.IsNullOrEmpty(options.OutputFolder) ? vcfFile + ".tmp" : Path.Combine(options.OutputFolder, Path.GetFileName(vcfFile));
                        try
                        {
                            var fileProcessTime = DateTime.Now;
                            logger.InfoFormat("Start processing {0}", vcfFile);

                            var postProcessor = factory.CreatePostProcessor(vcfFile, outputVcfFile);

                            postProcessor.Execute();

                            // In-place mode replaces the original only after Execute succeeded:
                            // the original is deleted, then the temp file is renamed to its name.
                            if (string.IsNullOrEmpty(options.OutputFolder))
                            {
                                File.Delete(vcfFile);
                                File.Move(outputVcfFile, vcfFile);
                            }

                            logger.InfoFormat("Finish processing {0} in {1}m", vcfFile, DateTime.Now.Subtract(fileProcessTime).TotalMinutes);
                        }
                        catch (Exception ex)
                        {
                            error = true;

                            if (logger != null)
                            {
                                logger.Error(string.Format("Error Processing {0}.", vcfFile), ex);
                            }

                            throw;
                        }
                        finally
                        {
                            // Only the temp file of a failed in-place job is removed here.
                            if (error && string.IsNullOrEmpty(options.OutputFolder) && File.Exists(outputVcfFile))
                            {
                                File.Delete(outputVcfFile);
                            }
                        }
                    }));
                }

                jobManager.Process(jobs);
            }
            catch (Exception ex)
            {
                if (logger != null)
                {
                    logger.Error(ex.Message, ex);
                }

                throw;
            }
            finally
            {
                // logger is null only when the failure came before logging was configured, so the
                // completion lines are written only once logging exists.
                if (logger != null)
                {
                    logger.InfoFormat("Completed in {0}m.", DateTime.Now.Subtract(startTime).TotalMinutes);
                    logger.Info("************** End Variant Post Processor **************");
                }
            }
        }

        public static ApplicationOptions Parse(string[] arguments)
        {
            // Parsing starts from the defaults, so any option not given keeps its constructor
            // value.
            var options = new ApplicationOptions();

            var key = string.Empty;
            var value = string.Empty;

            try
            {
                // Arguments are read as key-value pairs. The loop stops one short of the end, and
                // the extra i++ below skips the value, so a trailing key with no value is ignored.
                // Example: -mode baselineonly -maxThreads 4 reads keys at indexes 0 and 2.
                for (var i = 0; i < arguments.Length - 1; i++)
                {
                    key = arguments[i];
                    // An empty key advances by one position only, so the argument after it is then
                    // read as a key.
                    if (string.IsNullOrEmpty(key))
                    {
                        continue;
                    }

                    value = arguments[i + 1].Trim();
                    // Keys match case-insensitively. Values keep their case, except mode and
                    // baseline method, which are lowercased only for comparison.
                    key = key.ToLower();

                    switch (key)
                    {
                        case "-vcffiles":
                            // Items are split on commas, e.g. 'a.vcf,b.vcf' gives two paths. Only
                            // the whole value is trimmed, not the individual items.
                            options.VcfInputFiles = value.Split(_delimiter);
                            break;
                        case "-vcffolder":
                            options.VcfInputFolder = value;
                            break;
                        case "-outputfolder":
                            options.OutputFolder = value;
                            break;
                        case "-priorfiles":
                            options.PriorFiles = value.Split(_delimiter);
                            break;
                        case "-baselinefile":
                            options.BaselineFile = value;
                            break;
                        case "-depththreshold":
                            options.DepthThreshold = int.Parse(value);
                            break;
                        case "-qscorethreshold":
                            options.QscoreThreshold = int.Parse(value);
                            break;
                        case "-denovocrossfamilysupportthreshold":
                            options.DenovoCrossFamilySupportThreshold = int.Parse(value);
                            break;
                        case "-priorscrossfamilysupportthreshold":
                            options.PriorsCrossFamilySupportThreshold = int.Parse(value);
                            break;
                        case "-totalfamilysupportthreshold":
                            options.TotalFamilySupportThreshold = int.Parse(value);
                            break;
                        case "-weightedscorethreshold":
                            options.WeightedScoreThreshold = float.Parse(value);
                            break;
                        case "-weightedscorefactors":
                            // Any number of factors is accepted here; Validate later requires
                            // exactly four.
                            var weightedScoreFactors = value.Split(_delimiter);
                            var factors = new float[weightedScoreFactors.Length];
                            for (var j = 0; j < weightedScoreFactors.Length; j++)
                            {
                                factors[j] = float.Parse(weightedScoreFactors[j]);
                            }

                            options.WeightedScoreFactors = factors;
                            break;
                        case "-baselineneighborhoodsize":
                            options.BaselineNeighborhoodSize = int.Parse(value);
                            break;
                        case "-maxthreads":
                            options.MaxThreads = int.Parse(value);
                            break;
                        case "-sumbaseline":
                            options.SumBaseline = bool.Parse(value);
                            break;
                        case "-baselinemethod":
                            if (value.ToLower().Equals("ks"))
                            {
                                options.BaselineMethod = BaselineMethod.KS;
                            }
                            else if (value.ToLower().Equals("wilcox"))
                            {
                                options.BaselineMethod = BaselineMethod.Wilcox;
                            }
                            else
                            {
                                throw new Exception(string.Format("Unrecognized baseline method '{0}'", value));
                            }

                            break;
                        case "-mode":
                            if (value.ToLower().Equals("lowfrequency"))
                            {
                                options.Mode = Mode.LowFrequency;
                            }
                            else if (value.ToLower().Equals("baselineonly"))
                            {
                                options.Mode = Mode.BaselineOnly;
                            }
                            else
                            {
                                throw new Exception(string.Format("Unrecognized mode '{0}'", value));
                            }

                            break;
                        default:
                            // An unknown key stops parsing; the catch below wraps it like any
                            // other error.
                            throw new Exception(string.Format("Unknown argument '{0}'", arguments[i]));
                    }

                    i++;
                }

                return options;
            }
            catch (Exception ex)
            {
                // Every parse failure, including number format errors, is rethrown as a plain
                // Exception naming the last key and value read. The inner exception is not
                // attached.
                throw new Exception(string.Format("Unable to parse argument {0} {1}: {2}", key, value, ex.Message));
            }
        }

        /// <summary>
        /// Prints the executable version and then the required and optional options, each list
        /// sorted alphabetically.
        /// </summary>
        public static void PrintUsageInfo()
        {
            var optionsRequired = new List<string>();
            var optionsNotRequired = new List<string>();

            optionsRequired.Add("-vcfFiles                    : List of input vcf files.");
            optionsRequired.Add("-baselineFile                : Baseline file to use.");

            optionsNotRequired.Add("-mode                        : Application mode, 'lowfrequency' or 'baselineonly'.  Default is 'lowfrequency'.");
            optionsNotRequired.Add("-vcfFolder                   : Folder for input vcf files.  Can be provided in place of -vcfFiles.");
            optionsNotRequired.Add("-priorFiles                  : List of priors files to use (vcf format). Used in 'lowfrequency' mode.");
            optionsNotRequired.Add("-outputFolder                : Folder where output files should be created.  If not provided, input vcf files will be overwritten.");
            optionsNotRequired.Add("-depthThreshold              : Minimum depth allowed for reference calls.  Default is 500.");
            optionsNotRequired.Add("-qscoreThreshold             : Minimum baseline qscore allowed.  Default is 10.");
            optionsNotRequired.Add("-denovoCrossFamilySupportThreshold : Minimum cross family support allowed for denovo variants if total support is not met.  Default is 2.");
            optionsNotRequired.Add("-priorsCrossFamilySupportThreshold : Minimum cross family support allowed for priors variants if total support is not met.  Default is 1.");
            optionsNotRequired.Add("-totalFamilySupportThreshold : Minimum total support allowed, before cross family support threshold is applied.  Default is 2.");
            optionsNotRequired.Add("-weightedScoreThreshold      : Minimum weighted score allowed.  Default is 0.5.");
            optionsNotRequired.Add("-weightedScoreFactors        : Comma separated list of factors to apply to cross family stitched, cross family non stitched, single family stitched, and single family non stitched, respectively.  Default is '1,0.7,0.7,0.1'.");
            optionsNotRequired.Add("-baselineNeighborhoodSize    : Neighborhood size for baseline calculation.  Value of 0 will take exact position, value of 1 will take one upstream and one downstream neighbor, etc.  Default is 3.");
            optionsNotRequired.Add("-maxThreads                  : Maximum number of threads, capped at processor count for system.  Default is 20.");
            optionsNotRequired.Add("-baselineMethod              : Statistical method used to calculate baseline, 'ks' or 'wilcox'.  Default is 'ks'.");
            optionsNotRequired.Add("-sumBaseline                 : Whether to sum baseline values across neighborhood instead of taking max, 'true' or 'false'.  Default is 'false'.");
            optionsRequired.Sort();
            optionsNotRequired.Sort();

            Console.WriteLine("Version {0}", Assembly.GetExecutingAssembly().GetName().Version);
            Console.WriteLine("Options are case insensitive and should be space separated.");
            Console.WriteLine(string.Empty);
            Console.WriteLine("Required options:");
            foreach (var option in optionsRequired)
            {
                Console.WriteLine(" " + option);
            }

            Console.WriteLine(string.Empty);
            Console.WriteLine("Optional options:");

            foreach (var option in optionsNotRequired)
            {
                Console.WriteLine(" " + option);
            }
        }

        private static void InitLogger(string logDirectory)
        {
            // A timestamp down to microseconds gives each run its own log file name. The path is
            // set as the log4net global property logFile before the XML configuration is loaded.
            GlobalContext.Properties["logFile"] = Path.Combine(logDirectory, string.Format("PepeLog-{0}.txt", DateTime.Now.ToString("yyyy.MM.dd.HH.mm.ss.ffffff")));

            XmlConfigurator.Configure();
        }
    }
}
