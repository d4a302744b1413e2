/*
 * Checks whether a version string is compatible with a configured minimum, target and constraint
 * version, and returns the outcome with a snapshot of those settings. Callers build it with a
 * contract type, then set MinVersion and TargetVersion (and, if wanted, ConstraintVersion and
 * RemoteVersion) before calling CheckVersionContractResult. That method parses the input into the
 * shared _needConfirmedVersion field and returns ConstraintCase on an exact constraint match.
 * Otherwise it passes the desktop or UWP rule, chosen by contract type, through a VersionIdentify
 * delegate. When build numbers are ignored, every parsed version, the input included, first loses
 * its last dotted part.
 */
using System;
using System.Collections.Generic;
using System.Xml.XPath;

namespace GiftBox.Common.VersionContract
{
    public class VersionContract : VersionContractImpl, IDisposable
    {
        /// <summary>
        /// Input of the latest check, written by SetNeedConfirmedVersion and read by every rule, so
        /// each call overwrites it.
        /// </summary>
        private Version _needConfirmedVersion;
        private Version _targetVersion;
        private Version _minVersion;
        private Version _constraintVersion;
        /// <summary>
        /// Kept as raw text and never compared; it is only copied into the result info.
        /// </summary>
        private string _remoteVersion;
        /// <summary>
        /// Text returned by unset getters and parsed when a setter gets null: four parts for
        /// UwpCheckDesktop, three otherwise.
        /// </summary>
        private string _InitVersion;
        private bool _isIgnoreBuildNumber;
        private readonly int offset;
        /// <summary>
        /// Signature shared by IdentifyDesktop and IdentifyUwp, so CheckSupportRange can hand
        /// either one to CheckSupportRangeByType.
        /// </summary>
        internal delegate Tuple<VersionContractResult, VersionContractInfo> VersionIdentify();
        private enum VersionTime
        {
            Earlier = -1,
            Same = 0,
            Later = 1,
        }
        private bool _disposed;

        private AppVersionContractType _contractType;
        /// <summary>
        /// Chains to the private constructor first, so offset and _disposed are set before the
        /// type-specific fields.
        /// </summary>
        public VersionContract(AppVersionContractType contractType, bool isIgnoreBuildNumber = false) : this()
        {
            _contractType = contractType;
            _isIgnoreBuildNumber = isIgnoreBuildNumber;
            _InitVersion = (contractType == AppVersionContractType.UwpCheckDesktop) ? "0.0.0.0" : "0.0.0";
        }


        private VersionContract() {
            _contractType = AppVersionContractType.None;
            _isIgnoreBuildNumber = false;
            _disposed = false;
            // ignoreBuildNumber cuts the version at the last dot's index plus this offset, so 0
            // drops the dot and the whole last part.
            offset = 0;
        }
        
        ~VersionContract()
        {
            Dispose(false);
        }


        public string TargetVersion
        {
            get
            {
                if (_targetVersion != null)
                    return _targetVersion.ToString();
                return _InitVersion;
            }

            set
            {
                // Null stores the untrimmed init version; MinVersion and ConstraintVersion follow
                // the same rule, and text that Version cannot parse throws straight to the caller.
                if (value == null)
                    _targetVersion = new Version(_InitVersion);
                else
                    _targetVersion = (_isIgnoreBuildNumber) ? new Version(ignoreBuildNumber(value)) : new Version(value);
            }
        }

        public string MinVersion
        {
            get
            {
                if (_minVersion != null)
                    return _minVersion.ToString();
                return _InitVersion;
            }

            set
            {
                if (value == null)
                    _minVersion = new Version(_InitVersion);
                else
                    _minVersion = (_isIgnoreBuildNumber) ? new Version(ignoreBuildNumber(value)): new Version(value);
            }
        }

        public string ConstraintVersion
        {
            get
            {
                if (_constraintVersion != null)
                    return _constraintVersion.ToString();
                return _InitVersion;
            }

            set
            {
                if (value == null)
                    _constraintVersion = new Version(_InitVersion);
                else
                    _constraintVersion = (_isIgnoreBuildNumber) ? new Version(ignoreBuildNumber(value)) : new Version(value);
            }
        }

        /// <summary>
        /// Stored as given, without parsing or trimming.
        /// </summary>
        public string RemoteVersion
        {
            get
            {
                if (_remoteVersion != null)
                    return _remoteVersion;
                return _InitVersion;
            }

            set
            {
                _remoteVersion = value;
            }
        }


        private VersionContractResult CheckConstraintVersion()
        {
            // With no constraint set, the null-conditional yields null, which never equals 0, so
            // UnKnown results; only exact equality counts.
            if (0 == _constraintVersion?.CompareTo(_needConfirmedVersion))
                return VersionContractResult.ConstraintCase;
            return VersionContractResult.UnKnown;
        }

        private Tuple<VersionContractResult, VersionContractInfo> IdentifyDesktop()
        {
            // Example: with min 1.0.0 and target 2.0.0, inputs 1.5.0 and 2.0.0 give SupportRange,
            // while 0.9.0 and 2.1.0 give NeedUpdateService.
            VersionContractResult result = VersionContractResult.SupportRange;
            VersionContractInfo info = null;
            try
            {
                // Supported when the confirmed version lies from the minimum to the target, both
                // included. Any other value asks for a service update.
                if ((0 <= _needConfirmedVersion.CompareTo(_minVersion)) && (0 <= _targetVersion.CompareTo(_needConfirmedVersion)))
                    result = VersionContractResult.SupportRange;
                else
                    result = VersionContractResult.NeedUpdateService;

            }
            catch (Exception e)
            {
                // Reached when _targetVersion is unset. An unset _minVersion does not throw here,
                // because Version.CompareTo(null) returns 1, but the info line below then throws
                // to the caller's catch.
                result = VersionContractResult.Fail;
            }
           
            // Reads the field rather than the property, so an unset remote version is null here,
            // not the init text.
            info = new VersionContractInfo { minVersion = _minVersion.ToString(), targetVersion = _targetVersion.ToString(), remoteVersion = _remoteVersion, result = result };
            return new Tuple<VersionContractResult, VersionContractInfo>(result, info);
        }

        private Tuple<VersionContractResult, VersionContractInfo> IdentifyUwp()
        {
            VersionContractResult result = VersionContractResult.SupportRange;
            VersionContractInfo info = null;
            try
            {
                // The second check runs after this one and resets the result to SupportRange
                // whenever the target is at or below the input. Example with min 2.0.0 and target
                // 3.0.0: 1.0.0 gives NeedUpdateUWP, while 2.5.0 and 4.0.0 keep SupportRange.
                if (-1 == _needConfirmedVersion.CompareTo(_minVersion))
                    result = VersionContractResult.NeedUpdateUWP;

                if (0 >= _targetVersion.CompareTo(_needConfirmedVersion))
                    result = VersionContractResult.SupportRange;
            }
            catch (Exception e)
            {
                result = VersionContractResult.Fail;
            }
            info = new VersionContractInfo { minVersion = _minVersion.ToString(), targetVersion = _targetVersion.ToString(), remoteVersion = _remoteVersion, result = result };
            return new Tuple<VersionContractResult, VersionContractInfo>(result, info);
        }


        private Tuple<VersionContractResult, VersionContractInfo> CheckSupportRange()
        {
            Tuple<VersionContractResult, VersionContractInfo> result = null;
            // UwpCheckDesktop applies the desktop rule and DesktopCheckUwp the UWP rule; None or
            // any other type leaves result null, and that null is returned unchanged.
            switch (_contractType) {
                case AppVersionContractType.UwpCheckDesktop:
                    result  = CheckSupportRangeByType(IdentifyDesktop);
                    break;
                case AppVersionContractType.DesktopCheckUwp:
                    result = CheckSupportRangeByType(IdentifyUwp);
                    break;
                default:
                    break;
            }
            return result;
        }

    private void SetNeedConfirmedVersion(string version)
        {
            // A throw from null or unparsable text reaches CheckVersionContractResult's catch.
            _needConfirmedVersion = _isIgnoreBuildNumber ? new Version(ignoreBuildNumber(version)) : new Version(version);
        }
        
        private Tuple<VersionContractResult, VersionContractInfo> CheckSupportRangeByType(VersionIdentify vi)
        {
            return vi();
        }

        internal string ignoreBuildNumber(string preVersion)
        {
            try
            {
                return preVersion.Remove(preVersion.LastIndexOf('.') + offset);
            }
            catch (Exception e)
            {
                return String.Empty;
            }
        }

        public Tuple<VersionContractResult, VersionContractInfo> CheckVersionContractResult(string needConfirmedVersion)
        {
            Tuple<VersionContractResult, VersionContractInfo> result = null;
            try
            {
                // A null argument throws on ToString and lands in the catch below, giving Fail
                // with no info.
                if (needConfirmedVersion.ToString() == null)
                    return new Tuple<VersionContractResult, VersionContractInfo>(VersionContractResult.Fail, null);
                SetNeedConfirmedVersion(needConfirmedVersion);
                // The constraint wins before any range rule, so a match returns ConstraintCase
                // with null info even when the input lies in range.
                if( VersionContractResult.ConstraintCase == CheckConstraintVersion())
                    return  new Tuple<VersionContractResult, VersionContractInfo>(VersionContractResult.ConstraintCase, null);
                result  = CheckSupportRange();
            }
            catch (Exception e)
            {
                result = new Tuple<VersionContractResult, VersionContractInfo>(VersionContractResult.Fail, null);
            }
            return result;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Both Dispose() and the finalizer come here, and the only effect is recording _disposed.
        /// </summary>
        protected virtual void Dispose(Boolean disposing)
        {
            if (!_disposed)
            {
                _disposed = true;
            }
        }
    }
}
