using System;
using System.Security.Cryptography;
using PAdESClientSideSigner;
using PAdESClientSideSigner.Logger;
using PAdESClientSideSigner.Logger.Entities;
using PAdESClientSideSigner.Model;

// ReSharper disable RedundantAssignment
// ReSharper disable LocalizableElement

namespace PAdESClientSideSigner;

public sealed partial class PadesSigner
{
    // Properties

    public bool checkCrl
    {
        get => _checkCrl;
        set
        {
            if (string.IsNullOrEmpty(ServerAddress))
            {
                _checkCrl = value;
                if (!_checkCrl)
                {
                    checkOcsp = false;
                    logger.Write("checkCrl=false, implies also: ocsp false");
                }
            }
            else
            {
                try
                {
                    _checkCrl = bool.Parse(Mediator.GetSafeValue<string>(ServerRequest.CheckCrl));
                }
                catch (Exception)
                {
                    _checkCrl = true;
                }
            }
        }
    }

    public bool checkOcsp
    {
        get => _checkOcsp;
        set
        {
            if (string.IsNullOrEmpty(ServerAddress))
            {
                _checkOcsp = value;
            }
            else
            {
                try
                {
                    _checkOcsp = bool.Parse(Mediator.GetSafeValue<string>(ServerRequest.CheckOcsp));
                }
                catch (Exception)
                {
                    _checkOcsp = true;
                }
            }
        }
    }

    public int OfsetX
    {
        get => _offsetX;
        set => _offsetX = value;
    }

    public int OfsetY
    {
        get => _offsetY;
        set => _offsetY = value;
    }

    public string SignReason
    {
        get => _signReason;
        set => _signReason = value;
    }

    public string WidgetPages { get; set; } = "last";

    public ESignWidgetPositionEnum WidgetPos { get; set; } = ESignWidgetPositionEnum.Jobb_also_sarok;

    public bool IsSigned { get; private set; }

    public bool IsTimestamped { get; private set; }

    public bool HasError => _errLog.Length > 0;

    public bool SaveDetailedLogInAllCases
    {
        get => _saveDetailedLogInAllCases;
        set
        {
            _saveDetailedLogInAllCases = value;
            logger.SaveLogLinesInSignerlog = true;
        }
    }



    public string GetSignerLog => signerLogger.GetCachedLogLines();
}
