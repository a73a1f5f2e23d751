/*
 * Collects the strings of the service message format: envelope keys, service, action and event
 * names, parameter and data keys, and per-service field keys, grouped under service headings.
 * Every member except the two tables at the end is a const, which the compiler copies into each
 * use. The two tables are static readonly and filled by the type initializer.
 * ParametersToTagMapping turns a pair-trading parameter name into a tag string, and each outer key
 * of ConversionMap is one of those tags, mapping an input text to the text to use for it. Many
 * constants share one text, so a value alone does not show which constant produced it.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Taldeto.Oems.WebService
{
    class Constants
    {
        /// <summary>
        /// An int const with no unit given in this class; it is unrelated to OrderFieldTimeout,
        /// which is only the key text timeout.
        /// </summary>
        public const int DefaultTimeout = 30000;

        // --------------------- Field keys
        public const string FieldMessageID          = "messageId";
        /// <summary>
        /// Each value here is the exact key text, case included, so editing a value changes the key
        /// at every use of the constant. The names do not always spell the text: FieldMessageID is
        /// messageId and FieldMessageReferenceID is messageReferenceId.
        /// </summary>
        public const string FieldService            = "service";
        public const string FieldParams             = "params";
        public const string FieldAction             = "action";
        public const string FieldEvent              = "event";
        public const string FieldMessageReferenceID = "messageReferenceId";
        /// <summary>
        /// The DataField and Param constants further down take their prefixes from this key, data,
        /// and from FieldParams, params.
        /// </summary>
        public const string FieldData               = "data";
        public const string FieldStatus             = "status";

        // --------------------- Event/status values
        public const string EventShutDown = "shutdown";
        public const string EventWarning  = "warning";
        /// <summary>
        /// These two are named as keys within the status entry rather than as top-level keys. The
        /// text message is also used by ViolatedComplianceFieldMessage, while code appears only
        /// here.
        /// </summary>
        public const string StatusFieldCode = "code";
        public const string StatusFieldMessage = "message";

        // --------------------- Messages sent in the status object
        public const string Missing = "!MISSING!";
        /// <summary>
        /// The slots are written %s, and string.Format fills only indexed slots such as {0}, so
        /// filling these takes a replacement that looks for %s.
        /// MessageInvalidParameterValueAllowedValueList has two slots; its text puts the value
        /// first and the allowed list second.
        /// </summary>
        public const string MessageUnknownAction            = "Unknown action '%s'";
        public const string MessageMissingParameter         = "Missing parameter '%s'";
        public const string MessageMissingParameterValue    = "Missing parameter value '%s'";
        public const string MessageInvalidParameterValue    = "Invalid parameter value '%s'";
        public const string MessageInvalidParameterValueAllowedValueList = "Invalid parameter value '%s' (allowed values: %s)";

        /// <summary>
        /// EventActionReject, whose text is reject, is the only constant with the EventAction
        /// prefix, and no Action constant in this class holds the same text.
        /// </summary>
        public const string EventActionReject = "reject";

        // --------------------- AUTH SERVICE          -------------------------
        public const string ServiceAuth = "auth";

        // --------------------- Incoming messages        
        public const string ActionAuth = "auth";
        /// <summary>
        /// ServiceAuth, ActionAuth and EventAuth all hold auth, so the text alone cannot show which
        /// of the three it matched. Only the key it sits under (service, action or event) tells
        /// them apart.
        /// </summary>
        public const string EventAuth  = "auth";

        /// <summary>
        /// FieldGroup and FieldUser pair by name with FieldAvailableGroups and FieldAvailableUsers.
        /// FieldIDToken and FieldAccessToken are separate keys, idToken and accessToken, and their
        /// text uses a lower-case Id.
        /// </summary>
        public const string FieldGroup                  = "group";
        public const string FieldUser                   = "user";
        public const string FieldIDToken                = "idToken";
        public const string FieldAccessToken            = "accessToken";
        public const string FieldAvailableGroups        = "availableGroups";
        public const string FieldAvailableUsers         = "availableUsers";
        /// <summary>
        /// These are named as keys of the ID token payload, and their texts differ from those of
        /// FieldGroup and FieldUser. A group or user key taken from the message therefore never
        /// equals one of these.
        /// </summary>
        public const string IDTokenPayloadFieldCompassGroup = "compassGroup";
        public const string IDTokenPayloadFieldCompassUser = "compassUsername";
        public const string FieldAuthMethod                 = "authMethod";
        public const string OpenIdConnect                   = "openIdConnect";
        
        // --------------------- ORDER BOOK SERVICE    -------------------------
        public const string ActionSubscribe     = "subscribe";
        public const string ActionUnsubscribe   = "unsubscribe";
        public const string EventUpdate         = "update";

        public const string ParamSubscriptionID = "subscriptionId";
        /// <summary>
        /// The text symbolType is shared by ParamSymbolType, ServiceFieldSymbolType,
        /// OrderFieldSymbolType and ParamProductDetailsSymbolType, so all four compare equal.
        /// </summary>
        public const string ParamSymbolType     = "symbolType";
        public const string ParamFilter         = "filter";

        public const string DataFieldIsComplete = "isComplete";

        /// <summary>
        /// ServiceField keys repeat the texts of the same-named order, execution and position keys,
        /// such as symbol, broker, side, tag and owner. Their isDeleted and isFrozen also match
        /// OrderFieldIsDeleted and ExecutionFieldIsDeleted, so keys from these groups compare
        /// equal.
        /// </summary>
        public const string ServiceFieldSymbol          = "symbol";
        public const string ServiceFieldSymbolType      = "symbolType";
        public const string ServiceFieldBrokerAccount   = "brokerAccount";
        public const string ServiceFieldInternalAccount = "internalAccount";
        /// <summary>
        /// The text is tradeBook with an upper-case B, as in OrderFieldTradebook,
        /// PositionFieldScopeTradebook and ExecutionFieldTradebook, although every constant name
        /// spells Tradebook. Under the default case-sensitive string comparison, tradebook is a
        /// different key.
        /// </summary>
        public const string ServiceFieldTradebook       = "tradeBook";
        public const string ServiceFieldBroker          = "broker";
        public const string ServiceFieldExchange        = "exchange";
        public const string ServiceFieldOwner           = "owner";
        public const string ServiceFieldSide            = "side";
        public const string ServiceFieldTag             = "tag";
        public const string ServiceFieldIsDeleted       = "isDeleted";
        public const string ServiceFieldIsFrozen        = "isFrozen";

        // --------------------- ORDERS SERVICE        -------------------------
        public const string ServiceOrders = "orders";

        // ----- Messages received --------------------------
        public const string ActionRegister          = "register";
        /// <summary>
        /// The combined actions registerAndSend and amendAndSend are their own texts. String
        /// equality is exact, so a check against ActionRegister or ActionAmend does not match them.
        /// </summary>
        public const string ActionRegisterAndSend   = "registerAndSend";
        public const string ActionSend              = "send";
        public const string ActionCancel            = "cancel";
        public const string ActionAmend             = "amend";
        public const string ActionAmendAndSend      = "amendAndSend";
        /// <summary>
        /// This action text, manualExecution, is the same as OrderFieldManualExecution: one is an
        /// action name, the other an order key.
        /// </summary>
        public const string ActionManualExecution   = "manualExecution";

        /// <summary>
        /// ParamOrder is the singular order, while DataFieldOrders and ServiceOrders are both the
        /// plural orders.
        /// </summary>
        public const string ParamOrder = "order";

        /// <summary>
        /// The text orderId is shared by DataFieldOrderID, OrderFieldID, ExecutionFieldOrderID,
        /// ParamOrderID and ComplianceViolatingOrderFieldOrderID.
        /// </summary>
        public const string DataFieldOrderID = "orderId";
        public const string DataFieldOrders  = "orders";

        // ----- Order related fields       
        public const string OrderFieldID                    = "orderId";
        /// <summary>
        /// Order keys. A constant's name does not always spell its text; for example,
        /// OrderFieldOrderFlowType is flowType and OrderFieldDayAveragePrice is dayAvgPx, so search
        /// by the text when matching an incoming key.
        /// </summary>
        public const string OrderFieldIsParent              = "isParent";
        public const string OrderFieldParentID              = "parentId";
        public const string OrderFieldIsDeleted             = "isDeleted";
        public const string OrderFieldIsFrozen              = "isFrozen";
        public const string OrderFieldCreationTime          = "creationTime";
        public const string OrderFieldSendTime              = "sendTime";
        public const string OrderFieldLastUpdateTime        = "lastUpdateTime";
        public const string OrderFieldBrokerAccount         = "brokerAccount";
        public const string OrderFieldInternalAccount       = "internalAccount";
        public const string OrderFieldTradebook             = "tradeBook";
        public const string OrderFieldExecutedQuantity      = "executedQuantity";
        /// <summary>
        /// The text state here equals ComplianceViolationFieldState. OrderFieldStatus below has the
        /// text status, as do FieldStatus and DecisionFieldStatus, so only where a key sits shows
        /// which object it belongs to.
        /// </summary>
        public const string OrderFieldState                 = "state";
        public const string OrderFieldLimitPrice            = "limitPrice";
        public const string OrderFieldQuantity              = "quantity";
        public const string OrderFieldSide                  = "side";
        public const string OrderFieldSymbol                = "symbol";
        public const string OrderFieldSymbolType            = "symbolType";
        public const string OrderFieldClientOrderID         = "clientOrderId";
        public const string OrderFieldBroker                = "broker";
        public const string OrderFieldExchange              = "exchange";
        public const string OrderFieldOwner                 = "owner";
        public const string OrderFieldOrderFlowType         = "flowType";
        public const string OrderFieldAllocationMethod      = "allocationMethod";
        public const string OrderFieldTag                   = "tag";
        public const string OrderFieldStatus                = "status";
        public const string OrderFieldErrorMessage          = "errorMessage";
        public const string OrderFieldNotionalValue         = "notionalValue";
        public const string OrderFieldExecutedValue         = "executedValue";
        public const string OrderFieldReferencePrice        = "referencePrice";
        public const string OrderFieldAveragePrice          = "averagePrice";
        public const string OrderFieldPreviousExecutedQuantity = "previousExecutedQuantity";
        public const string OrderFieldPreviousExecutedValue = "previousExecutedValue";
        public const string OrderFieldSynthType             = "synthType";
        public const string OrderFieldCondition             = "condition";
        public const string OrderFieldOrderType             = "orderType";
        public const string OrderFieldTimeInForce           = "timeInForce";
        public const string OrderFieldOpenClose             = "openClose";
        public const string OrderFieldDayAveragePrice       = "dayAvgPx";
        public const string OrderFieldAggregatedParentID    = "aggregatedParentId";
        public const string OrderFieldBrokerDestinationParameters = "brokerDestinationParameters";
        public const string OrderFieldBulkID                = "bulkId";
        public const string OrderFieldCaspianCode           = "caspianCode";
        public const string OrderFieldClientAlias           = "clientAlias";
        public const string OrderFieldCommissionMethod      = "commissionMethod";
        public const string OrderFieldCrossingParameters    = "crossingParameters";
        public const string OrderFieldCurrentMarginFlag     = "currentMarginFlag";
        public const string OrderFieldExchangeExecutionID   = "exchangeExecutionId";
        public const string OrderFieldExchangeInternalID    = "exchangeInternalId";
        /// <summary>
        /// This text ends in upper-case ID, unlike exchangeExecutionId and exchangeInternalId
        /// beside it. With case-sensitive comparison, exchangeOrderId would be a different key.
        /// </summary>
        public const string OrderFieldExchangeOrderID       = "exchangeOrderID";
        public const string OrderFieldExternalID            = "externalId";
        public const string OrderFieldExternalOwner         = "externalOwner";
        /// <summary>
        /// The Fix keys end in lower-case Id in their text, for example fixExecId.
        /// ExecutionFieldFixExecID and ExecutionFieldFixExecRefID below reuse fixExecId and
        /// fixExecRefId.
        /// </summary>
        public const string OrderFieldFixBrokerOrderID      = "fixBrokerOrderId";
        public const string OrderFieldFixExecID             = "fixExecId";
        public const string OrderFieldFixExecRefID          = "fixExecRefId";
        public const string OrderFieldFixOrderID            = "fixOrderId";
        public const string OrderFieldFixingDate            = "fixingDate";
        public const string OrderFieldFreezeTime            = "freezeTime";
        public const string OrderFieldGroupingID            = "groupingId";
        public const string OrderFieldGroupingType          = "groupingType";
        public const string OrderFieldInternalNote          = "internalNote";
        public const string OrderFieldIsCrossing            = "isCrossing";
        public const string OrderFieldLastUpdateOwner       = "lastUpdateOwner";
        public const string OrderFieldLastTradingDate       = "lastTradingDate";
        public const string OrderFieldLimitRequestID        = "limitRequestId";
        public const string OrderFieldLimitRequestIDTime    = "limitRequestIdTime";
        public const string OrderFieldLimitStatus           = "limitStatus";
        public const string OrderFieldLiquiditySection      = "liquiditySection";
        public const string OrderFieldLiquidityTransactionID = "liquidityTransactionId";
        public const string OrderFieldLocateBroker          = "locateBroker";
        public const string OrderFieldManualExecution       = "manualExecution";
        public const string OrderFieldMargin                = "margin";
        public const string OrderFieldMatchID               = "matchId";
        public const string OrderFieldMifidFields           = "mifidFields";
        public const string OrderFieldNotionalPrice         = "notionalPrice";
        public const string OrderFieldBrokerOrdTypeFlag     = "brokerOrdTypeFlag";
        public const string OrderFieldCarriedFlag           = "carriedFlag";
        public const string OrderFieldCapacity              = "capacity";
        public const string OrderFieldConfirmation          = "confirmation";
        public const string OrderFieldCreatorComponent      = "creatorComponent";
        public const string OrderFieldInternalComment       = "internalComment";
        public const string OrderFieldLastExecutedTime      = "lastExecutedTime";
        public const string OrderFieldNote                  = "note";
        public const string OrderFieldSender                = "sender";
        public const string OrderFieldStopPrice             = "stopPrice";
        public const string OrderFieldStrategy              = "strategy";
        public const string OrderFieldTimeout               = "timeout";
        public const string OrderFieldTransferFromID        = "transferFromId";
        public const string OrderFieldTransferToID          = "transferToId";
        /// <summary>
        /// The texts workAMPM, workATDLDescription and workATDLGUI keep upper-case letters that
        /// their constant names (WorkAmpm, WorkAtdldescription, WorkAtdlgui) drop.
        /// </summary>
        public const string OrderFieldWorkAmpm              = "workAMPM";
        public const string OrderFieldWorkAtdldescription   = "workATDLDescription";
        public const string OrderFieldWorkAtdlgui           = "workATDLGUI";
        public const string OrderFieldWorkAutomate          = "workAutomate";
        public const string OrderFieldWorkBrkSpec           = "workBrkSpec";
        public const string OrderFieldWorkBrkSpecAtdl       = "workBrkSpecATDL";
        public const string OrderFieldWorkBrkSpecStrategy   = "workBrkSpecStrategy";
        public const string OrderFieldWorkTimeBegin         = "workTimeBegin";
        public const string OrderFieldWorkTimeEnd           = "workTimeEnd";
        public const string OrderFieldWorkType              = "workType";
        public const string OrderFieldWorkVolume            = "workVolume";
        public const string OrderFieldOriginator            = "originator";
        public const string OrderFieldPanicMode             = "panicMode";
        public const string OrderFieldPendingQuantity       = "pendingQuantity";
        public const string OrderFieldPositionMultiplier    = "positionMultiplier";
        public const string OrderFieldPrimaryExchangeBloombergCode = "primaryExchangeBloombergCode";
        public const string OrderFieldPrimaryExchangeReutersCode = "primaryExchangeReutersCode";
        public const string OrderFieldProductExpireDate     = "productExpireDate";
        public const string OrderFieldProductNativeCode     = "productNativeCode";
        /// <summary>
        /// The texts settlementCCY and tradedCCY end in upper-case CCY, while the constant names
        /// end in Ccy.
        /// </summary>
        public const string OrderFieldSettlementCcy         = "settlementCCY";
        public const string OrderFieldSettlementDate        = "settlementDate";
        public const string OrderFieldShortLocate           = "shortLocate";
        public const string OrderFieldStrategyID            = "strategyId";
        public const string OrderFieldStrategyType          = "strategyType";
        public const string OrderFieldSuspended             = "suspended";
        public const string OrderFieldTradedCcy             = "tradedCCY";
        public const string OrderFieldUnsolicitedTouch      = "unsolicitedTouch";
        public const string OrderFieldWaveID                = "waveId";

        // --------------------- POSITIONS SERVICE     -------------------------
        public const string ServicePositions = "positions";

        // ----- Mesages received --------------------------
        public const string ParamGroupBy = "groupBy";

        /// <summary>
        /// DataFieldPositions and ServicePositions are equal strings, both positions.
        /// </summary>
        public const string DataFieldPositions = "positions";

        // ----- Position related fields       
        public const string PositionFieldScopeSymbol            = "symbol";
        /// <summary>
        /// Scope keys reuse the texts of the order keys symbol, broker, brokerAccount,
        /// internalAccount, tradeBook, tag and owner. The text allocated appears only here.
        /// </summary>
        public const string PositionFieldScopeBroker            = "broker";
        public const string PositionFieldScopeBrokerAccount     = "brokerAccount";
        public const string PositionFieldScopeInternalAccount   = "internalAccount";
        public const string PositionFieldScopeTradebook         = "tradeBook";
        public const string PositionFieldScopeAllocated         = "allocated";
        public const string PositionFieldScopeSyntheticsFlag    = "sytheticsFlag";
        public const string PositionFieldScopeTag               = "tag";
        public const string PositionFieldScopeOwner             = "owner";

        /// <summary>
        /// For several position keys the constant name and the text differ: PositionFieldBuy is
        /// buyPosition, PositionFieldShortSellQty is shortSellQuantity and PositionFieldBtcQty is
        /// btcQuantity.
        /// </summary>
        public const string PositionFieldLongPosition           = "longPosition";
        public const string PositionFieldShortPosition          = "shortPosition";
        public const string PositionFieldStartOfDayPosition     = "startOfDayPosition";
        public const string PositionFieldEndOfDayPosition       = "eodOfDayPosition";
        public const string PositionFieldNetPosition            = "netPosition";
        public const string PositionFieldShortSellQty           = "shortSellQuantity";
        public const string PositionFieldBtcQty                 = "btcQuantity";
        public const string PositionFieldNetValue               = "netValue";
        public const string PositionFieldLongNotional           = "longNotional";
        public const string PositionFieldShortNotional          = "shortNotional";
        /// <summary>
        /// The texts realizedPL, unrealizedPL, totalPL and intraDayPL end in upper-case PL, while
        /// the constant names end in Pl.
        /// </summary>
        public const string PositionFieldRealizedPl             = "realizedPL";
        public const string PositionFieldUnrealizedPl           = "unrealizedPL";
        public const string PositionFieldTotalPl                = "totalPL";
        public const string PositionFieldStartOfDayPrice        = "startOfDayPrice";
        public const string PositionFieldBorrowExecuted         = "borrowExecuted";
        public const string PositionFieldBorrowSod              = "borrowSod";
        public const string PositionFieldBorrowPending          = "borrowPending";
        public const string PositionFieldBorrowEod              = "borrowEod";
        public const string PositionFieldClosePrice             = "closePrice";
        public const string PositionFieldBuy                    = "buyPosition";
        public const string PositionFieldBuyValue               = "buyValue";
        public const string PositionFieldBuyPending             = "buyPendingPosition";
        public const string PositionFieldBuyPendingValue        = "buyPendingValue";
        public const string PositionFieldSell                   = "sellPosition";
        public const string PositionFieldSellValue              = "sellValue";
        public const string PositionFieldSellPending            = "sellPendingPosition";
        public const string PositionFieldSellPendingValue       = "sellPendingValue";
        /// <summary>
        /// navPercent and navPercentRaw are two different keys, so a prefix match on navPercent
        /// would catch both.
        /// </summary>
        public const string PositionFieldNavPercent             = "navPercent";
        public const string PositionFieldNavPercentRaw          = "navPercentRaw";
        public const string PositionFieldIntraDayPl             = "intraDayPL";

        // --------------------- EXECUTIONS SERVICE    -------------------------
        public const string ServiceExecutions = "executions";

        /// <summary>
        /// Equal to ServiceExecutions; both are executions.
        /// </summary>
        public const string DataFieldExecutions = "executions";

        // ----- Execution related fields       
        public const string ExecutionFieldID                    = "executionId";
        /// <summary>
        /// ExecutionFieldID above is executionId, while this key reuses the order text orderId.
        /// Many execution keys below share their texts with order keys, such as fixExecId,
        /// fixExecRefId, parentId, originator and note.
        /// </summary>
        public const string ExecutionFieldOrderID               = "orderId";
        public const string ExecutionFieldSymbol                = "symbol";
        public const string ExecutionFieldIsDeleted             = "isDeleted";
        public const string ExecutionFieldIsFrozen              = "isFrozen";
        public const string ExecutionFieldBrokerAccount         = "brokerAccount";
        public const string ExecutionFieldInternalAccount       = "internalAccount";
        public const string ExecutionFieldTradebook             = "tradeBook";
        public const string ExecutionFieldOwner                 = "owner";
        public const string ExecutionFieldBroker                = "broker";
        public const string ExecutionFieldSide                  = "side";
        public const string ExecutionFieldFixExecID             = "fixExecId";
        public const string ExecutionFieldFixExecRefID          = "fixExecRefId";
        public const string ExecutionFieldQuantity              = "quantity";
        public const string ExecutionFieldPrice                 = "price";
        public const string ExecutionFieldTime                  = "time";
        public const string ExecutionFieldCommission            = "commission";
        public const string ExecutionFieldCommissionType        = "commissionType";
        public const string ExecutionFieldCommissionCurrency    = "commissionCurrency";
        public const string ExecutionFieldIsCanceled            = "isCanceled";
        public const string ExecutionFieldExecutionExchange     = "executionExchange";
        public const string ExecutionFieldIsSuspended           = "isSuspended";
        public const string ExecutionFieldIsManual              = "isManual";
        public const string ExecutionFieldExecExtraFields       = "execExtraFields";
        public const string ExecutionFieldNote                  = "note";
        public const string ExecutionFieldParentID              = "parentId";
        public const string ExecutionFieldOriginator            = "originator";
        public const string ExecutionFieldCurrentSentQty        = "currentSentQty";
        public const string ExecutionFieldMarginFlag            = "marginFlag";
        public const string ExecutionFieldQJump                 = "qJump";
        public const string ExecutionFieldLastModifiedTime      = "lastModifiedTime";
        /// <summary>
        /// The text counterPartyId has an upper-case P, although the constant name spells
        /// Counterparty.
        /// </summary>
        public const string ExecutionFieldCounterpartyID        = "counterPartyId";                
        public const string ExecutionFieldOrderExchange         = "orderExchange";
        public const string ExecutionFieldLastLiquidityIndicator= "lastLiquidityIndicator";
        public const string ExecutionFieldLastCapacity          = "lastCapacity";

        // --------------------- ANALYTICS SERVICE     -------------------------
        public const string ServiceAnalytics = "analytics";
       
        // ----- Messages sent --------------------------
        public const string DataFieldAnalytics = "analytics";
        
        // ----- Message received --------------------------
        public const string ParamOrderID = "orderId";
        /// <summary>
        /// ParamSymbol is symbol and ParamOrderID is orderId, the same texts as the order keys.
        /// ParamIncludeOtcTrades is includeOTCTrades, with upper-case OTC.
        /// </summary>
        public const string ParamSymbol = "symbol";
        public const string ParamStartTime = "startTime";
        public const string ParamEndTime = "endTime";
        public const string ParamUseRegisterTime = "useRegisterTime";
        public const string ParamUseAlgoStartTime = "useAlgoStartTime";
        public const string ParamUntilClose = "untilClose";
        public const string ParamIncludeOtcTrades = "includeOTCTrades";


        /// <summary>
        /// AnalyticsFieldAccvol is accVol, with an upper-case V that the constant name lacks.
        /// </summary>
        public const string AnalyticsFieldVwap = "vwap";
        public const string AnalyticsFieldAccvol = "accVol";

        // -------------------  TRADING CAPABILITIES SERVICE  -------------------------
        public const string ServiceTradingCapabilities = "tradingcapabilities";

        // ----- Messages sent --------------------------        
        public const string DataFieldTradingCap = "tradingcapabilities";
        

        // --------------------- COMPLIANCES SERVICE  -------------------------
        public const string ServiceCompliances = "compliances";

        // ----- Messages sent --------------------------        
        public const string DataFieldComplianceViolations = "complianceViolations";

        // ----- Messages sent --------------------------         
        public const string ComplianceViolationsFieldComplianceViolatingOrders = "complianceViolatingOrders";

        // ----- Message received --------------------------

        public const string ParamComplianceViolation = "complianceViolation";
        /// <summary>
        /// These parameter keys use the singular texts complianceViolation and
        /// complianceViolatingOrder, while DataFieldComplianceViolations and
        /// ComplianceViolationsFieldComplianceViolatingOrders above are plural.
        /// </summary>
        public const string ParamComplianceViolatingOrder = "complianceViolatingOrder";

        /// <summary>
        /// Unlike the other action names, these three contain a space and are neither camelCase nor
        /// hyphenated, so a match needs the exact text, space included.
        /// </summary>
        public const string ActionApprovalRequest       = "approval request";
        public const string ActionApprovalResponse      = "approval response";
        public const string ActionApprovalDecision      = "approval decision";

        
        // ----- parameter level fields
        public const string ComplianceViolationFieldID                              = "complianceViolationId";
        public const string ComplianceViolationFieldState                           = "state";
        /// <summary>
        /// This text is initiatorUser, not user, so it does not equal FieldUser.
        /// </summary>
        public const string ComplianceViolationFieldUser                            = "initiatorUser";

        /// <summary>
        /// The prefixes ComplianceViolatingOrder, Decision, ViolatedComplianceGroup,
        /// ViolatedCompliance, ExtraLabel and Suggestion group the keys below by name. Texts such
        /// as orderId, symbol, side, broker, exchange, quantity and price repeat keys from the
        /// order and execution groups.
        /// </summary>
        public const string ComplianceViolatingOrderFieldOrderID                    = "orderId";
        public const string ComplianceViolatingOrderFieldBroker                     = "broker";
        public const string ComplianceViolatingOrderFieldExchange                   = "exchange";
        public const string ComplianceViolatingOrderFieldSide                       = "side";
        public const string ComplianceViolatingOrderFieldSymbol                     = "symbol";
        public const string ComplianceViolatingOrderFieldQuantity                   = "quantity";
        public const string ComplianceViolatingOrderFieldPrice                      = "price";
        public const string ComplianceViolatingOrderFieldViolatedComplianceGroup    = "violatedComplianceGroup";
        public const string ComplianceViolatingOrderFieldViolatedCompliances        = "violatedCompliances";
        public const string ComplianceViolatingOrderFieldDecision                   = "decision";
        
        public const string DecisionFieldDecisionMaker                              = "decisionMaker";
        public const string DecisionFieldDecisionTime                               = "decisionTime";
        /// <summary>
        /// The text status is shared with FieldStatus and OrderFieldStatus.
        /// </summary>
        public const string DecisionFieldStatus                                     = "status";

        public const string ViolatedComplianceGroupFieldProtocol                    = "protocol";
        
        public const string ViolatedComplianceFieldLimitName                        = "limitName";
        public const string ViolatedComplianceFieldLimitTemplateName                = "limitTemplateName";
        public const string ViolatedComplianceFieldMessage                          = "message";
        public const string ViolatedComplianceFieldDetails                          = "details";
        public const string ViolatedComplianceFieldExtraLabels                      = "extraLabels";

        public const string ExtraLabelFieldLabel                                    = "label";
        public const string ExtraLabelFieldValue                                    = "value";

        public const string ViolatedComplianceFieldSuggestions                      = "suggestions";

        public const string SuggestionFieldField                                    = "field";
        public const string SuggestionFieldOldValue                                 = "oldValue";
        public const string SuggestionFieldNewValue                                 = "newValue";


        // --------------------- PRODUCT SERVICE  -------------------------
        public const string ServiceProduct = "product";

        /// <summary>
        /// The data key is the plural products, while ServiceProduct is the singular product.
        /// </summary>
        public const string DataFieldProducts = "products";

        // ----- Get Market Data -------------
        public const string ActionGetMarketProperties = "get-market-properties";
        /// <summary>
        /// Each product action comes as a hyphenated name and a camelCase Alias constant with
        /// different text. A comparison against only one of them misses the other spelling.
        /// </summary>
        public const string ActionGetMarketPropertiesAlias = "getMarketProperties";
        public const string ParamMarketPropertiesCode = "taldetoCode";

        // ----- Get Product Details -------------
        public const string ActionGetProductDetails = "get-product-details";
        public const string ActionGetProductDetailsAlias = "getProductDetails";
        /// <summary>
        /// ParamProductDetailsSymbolCode is symbol, not symbolCode, so this pair matches
        /// ParamSymbol and ParamSymbolType.
        /// </summary>
        public const string ParamProductDetailsSymbolCode = "symbol";
        public const string ParamProductDetailsSymbolType = "symbolType";

        // ----- Generic Product Search
        public const string ActionGenericSearch = "generic-search";
        public const string ActionGenericSearchAlias = "genericSearch";
        /// <summary>
        /// The generic search keys are searchTerm, page and limit. The texts page and limit appear
        /// nowhere else in this class, and limit does not equal limitName or limitStatus.
        /// </summary>
        public const string ParamGenericSearchTerm = "searchTerm";
        public const string ParamGenericSearchPage = "page";
        public const string ParamGenericSearchLimit = "limit";

        // --------------------- BORROW SERVICE    -------------------------
        public const string ServiceBorrow = "borrow";

        // ----- Create Borrow -------------
        public const string ActionBorrowCreate = "create";
        

        // --------------------- ALGO SERVICE  -------------------------
        public const string ServiceAlgo = "algo";

        // ----- Get Algo Strategies -------------
        public const string ActionGetAlgoStrategies = "get-algo-strategies";

        // ----- Get Algo Details -------------
        public const string ActionGetAlgoDetails = "get-algo-details";

        // --------------------- QUOTES SERVICE  -------------------------
        public const string ServiceQuotes = "quotes";

        // ----- Request Quote -------------
        public const string ActionRequest = "request";

        // --------------------- PAIR TRADING SERVICE  -------------------------
        public const string ServicePairs = "pairs";

        // ----- Pairup -------------
        public const string ActionPairUp = "pairUp";

        /// <summary>
        /// Maps pair-trading parameter names to tag strings, keeping insertion order.
        /// OrderedDictionary is non-generic, so keys and values come back as object and need a
        /// cast, and its key indexer returns null for a missing name instead of throwing. Keys
        /// compare case-sensitively, so Strategy and Version match only when capitalised, while the
        /// rest are lower snake_case. Each leg2 tag is its leg1 tag plus 100, for example
        /// leg1_threshold 6009 and leg2_threshold 6109. Static readonly fixes only the reference,
        /// not the entries, and a duplicate key would make Add throw during type initialization.
        /// </summary>
        public static readonly OrderedDictionary ParametersToTagMapping = new OrderedDictionary {
            { "Strategy" ,"8500" },
            { "Version" ,"7621" },
            { "target_spread" ,"6004" },
            { "target_ratio" ,"6003" },
            { "secondary_avg_price" ,"8178" },
            { "primary_avg_price" ,"8078" },
            { "pair_session_info_tag" ,"8076" },
            { "pair_executed_conversion_rate" ,"8075" },
            { "pair_error_reason" ,"8043" },
            { "active_cover_count" ,"8042" },
            { "pairs_is_hung" ,"8041" },
            { "leg2_instrument" ,"6101" },
            { "leg1_instrument" ,"6001" },
            { "leg2_threshold" ,"6109" },
            { "leg1_threshold" ,"6009" },
            { "leg_strategy" ,"6000" },
            { "leg2_slippage" ,"6108" },
            { "leg1_slippage" ,"6008" },
            { "slippage_percent_type" ,"6014" },
            { "leg2_concurrency" ,"6111" },
            { "leg1_concurrency" ,"6011" },
            { "leg2_slice_manual" ,"6107" },
            { "leg1_slice_manual" ,"6007" },
            { "leg2_primary" ,"6115" },
            { "leg1_primary" ,"6015" },
            { "leg2_enable_passive_pov", "6197" },
            { "leg2_enable_pov" ,"6199" },
            { "leg1_enable_passive_pov", "6097" },
            { "leg1_enable_pov" ,"6099" },
            { "leg2_pov_type", "6196" },
            { "leg1_pov_type", "6096" },
            { "pairs_ord_status" ,"6041" },
            { "incremental_float" ,"8056" },
            { "conversion" ,"6005" },
            { "leg2_execution_style" ,"6110" },
            { "leg1_execution_style" ,"6010" },
            { "leg2_executing_broker" ,"6117" },
            { "leg1_executing_broker" ,"6017" },
            { "continuous" ,"8057" },
            { "check_available_liquidity" ,"8053" },
            { "pairs_alert_action_type" ,"6040" },
            { "aggressive_vol_pct" ,"8065" },
            { "baseccy" ,"8062" },
            { "catch_up_strategy" ,"8064" },
            { "custom_executing_broker" ,"6018" },
            { "defined_conversion" ,"6006" },
            { "enable_i_would_ratio" ,"8060" },
            { "enable_i_would_spread" ,"8061" },
            { "end_time" ,"8100" },
            { "end_time_enable" ,"8102" },
            { "i_would_ratio" ,"8058" },
            { "i_would_spread" ,"8059" },
            { "increment_pct" ,"8055" },
            { "leg1_pov" ,"6098" },
            { "leg2_pov" ,"6198" },
            { "name" ,"6002" },
            { "pairs_alert_action_type_second" ,"8069" },
            { "start_time" ,"8099" },
            { "start_time_enable" ,"8101" },
            { "time_tolerance" ,"8068" },
            { "time_tolerance_enable" ,"8070" },
            { "trade_the_residual" ,"8054" },
            { "twap_timed" ,"8063" }
        };

        /// <summary>
        /// For each tag string, maps an input text to the text to use for that tag. For example,
        /// conversion gives 6005 above, and Live FX then gives CURRENCY, while LAST_PRICE under
        /// 6010 gives LAST. Lookups are case-sensitive, so the True that bool.ToString() returns
        /// misses the true key, and 8064 takes Passive where 6010 and 6110 take PASSIVE. Tags with
        /// no entry, such as 6004 for target_spread, make the indexer throw KeyNotFoundException,
        /// which TryGetValue avoids. Every inner map is its own instance, so editing one true/false
        /// map leaves the others unchanged.
        /// </summary>
        public static readonly Dictionary<string, Dictionary<string, string>> ConversionMap = new Dictionary<string, Dictionary<string, string>> {
            { "6005" , new Dictionary<string, string> {
                { "Defined FX", "DEFINED" },
                { "Live FX", "CURRENCY" },
                { "Auto Hedge FX", "AUTO_HEDGE_BASE" },
                { "None", "NONE" }
            }} ,
            { "6096", new Dictionary<string, string> {
                { "All", "ALL" },
                { "None", "NONE" },
                { "Marketable", "MARKETABLE" },
            }} ,
            { "6196", new Dictionary<string, string> {
                { "All", "ALL" },
                { "None", "NONE" },
                { "Marketable", "MARKETABLE" },
            }} ,
            { "8041",new Dictionary<string, string> {
                {"true" ,"Y"},
                {"false" ,"N"}
            }},
            { "6014",new Dictionary<string, string> {
                {"true" ,"Y"},
                {"false" ,"N"}
            }},
            { "6115",new Dictionary<string, string> {
                {"true" ,"Y"},
                {"false" ,"N"}
            }},
            { "6015",new Dictionary<string, string> {
                {"true" ,"Y"},
                {"false" ,"N"}
            }},
            { "6197",new Dictionary<string, string> {
                {"true" ,"Y"},
                {"false" ,"N"}
            }},
            { "6199",new Dictionary<string, string> {
                {"true" ,"Y"},
                {"false" ,"N"}
            }},
            { "6097",new Dictionary<string, string> {
                {"true" ,"Y"},
                {"false" ,"N"}
            }},
            { "6099",new Dictionary<string, string> {
                {"true" ,"Y"},
                {"false" ,"N"}
            }},
            { "8061",new Dictionary<string, string> {{"true" ,"Y"},{"false" ,"N"}}},
            { "8060",new Dictionary<string, string> {{"true" ,"Y"},{"false" ,"N"}}},
            { "8056",new Dictionary<string, string> {{"true" ,"Y"},{"false" ,"N"}}},
            { "8057",new Dictionary<string, string> {{"true" ,"Y"},{"false" ,"N"}}},
            { "8053",new Dictionary<string, string> {{"true" ,"Y"},{"false" ,"N"}}},
            { "8070",new Dictionary<string, string> {{"true" ,"Y"},{"false" ,"N"}}},
            { "8102",new Dictionary<string, string> {{"true" ,"Y"},{"false" ,"N"}}},
            { "8101",new Dictionary<string, string> {{"true" ,"Y"},{"false" ,"N"}}},
            { "6010" ,new Dictionary<string, string> {
                { "PASSIVE" , "PASSIVE" },
                { "LAST_PRICE", "LAST" },
                { "AGGRESSIVE" ,"AGGRESSIVE" },
                { "DEFAULT" ,"DEFAULT" },
            }},
            { "6110" ,new Dictionary<string, string> {
                { "PASSIVE" , "PASSIVE" },
                { "LAST_PRICE", "LAST" },
                { "AGGRESSIVE" ,"AGGRESSIVE" },
                { "DEFAULT" ,"DEFAULT" },
            } },
            { "8064" ,new Dictionary<string, string> {
                {"Passive" , "PASSIVE" },
                {"Aggressive" ,"AGGRESSIVE" }
            } }
        };


    }
}
