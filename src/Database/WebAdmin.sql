-- WEBADMIN database: statutory charge rates and the brokerage calculation of BrokerageDetails.aspx.
-- Loaded by start.sh; it can be loaded again (rates already there are kept).

-- Rates in percent of turnover, but nDPCharge: a flat amount for each sell.
CREATE TABLE IF NOT EXISTS BrokerageChargeRates (
    nMarketSegmentId int NOT NULL,
    sProductType varchar(20) NOT NULL,
    sInstrument varchar(3) NOT NULL,      -- '' cash, 'FUT', 'OPT'
    nSTTBuy numeric NOT NULL,             -- STT or CTT on a buy
    nSTTSell numeric NOT NULL,            -- STT or CTT on a sell
    nTransactionCharge numeric NOT NULL,  -- exchange transaction charge
    nSEBIFee numeric NOT NULL,
    nStampDuty numeric NOT NULL,          -- buy only
    nDPCharge numeric NOT NULL,
    nClearingCharge numeric NOT NULL,
    nGST numeric NOT NULL,                -- on brokerage + transaction + SEBI + clearing
    PRIMARY KEY (nMarketSegmentId, sProductType, sInstrument)
);

INSERT INTO BrokerageChargeRates VALUES
    (1, 'CNC', '', 0.1, 0.1, 0.00297, 0.0001, 0.015, 13.5, 0, 18),
    (1, 'MIS', '', 0, 0.025, 0.00297, 0.0001, 0.003, 0, 0, 18),
    (2, 'NRML', 'FUT', 0, 0.02, 0.00173, 0.0001, 0.002, 0, 0.0005, 18),
    (2, 'NRML', 'OPT', 0, 0.1, 0.03503, 0.0001, 0.003, 0, 0.0005, 18),
    (5, 'NRML', 'FUT', 0, 0.01, 0.0021, 0.0001, 0.002, 0, 0.0005, 18)
ON CONFLICT DO NOTHING;

-- One row of the order's charges, summed over its legs (the legs XML, else the order itself); no row without a rate.
CREATE OR REPLACE FUNCTION stp_CalculateBrokerageAndStatutoryCharges(
    p_MarketSegmentId int, p_Series text, p_ProductType text, p_TransactionType int, p_Quantity bigint,
    p_Price double precision, p_Brokerage double precision, p_LegIndicator int, p_Instrument text,
    p_PriceLocator double precision, p_LegDetails text DEFAULT NULL)
RETURNS TABLE (nTurnover numeric, nBrokerage numeric, nSTTCharges numeric, nTransactionCharges numeric,
    nSEBICharges numeric, nGSTCharges numeric, nStampCharges numeric, nDPCharges numeric,
    nClearingCharges numeric, nTotalCost numeric)
LANGUAGE sql STABLE AS $$
WITH legs AS (
    SELECT p_TransactionType AS nType, p_Quantity::numeric AS nQty, p_Price::numeric AS nPrice
    WHERE p_LegDetails IS NULL
    UNION ALL
    SELECT (xpath('/Leg/TransactionType/text()', leg))[1]::text::int,
           (xpath('/Leg/Quantity/text()', leg))[1]::text::numeric,
           (xpath('/Leg/Price/text()', leg))[1]::text::numeric
    FROM unnest(xpath('/LegDetails/Leg', p_LegDetails::xml)) AS leg
), leg_charges AS (
    SELECT l.nType = 1 AS bBuy, l.nQty * l.nPrice * p_PriceLocator::numeric AS nTurn, r.*
    FROM legs l
    JOIN BrokerageChargeRates r ON r.nMarketSegmentId = p_MarketSegmentId
        AND r.sProductType = p_ProductType AND r.sInstrument = p_Instrument
), leg_amounts AS (
    SELECT nTurn,
           nTurn * p_Brokerage::numeric / 100 AS nBrok,
           nTurn * CASE WHEN bBuy THEN nSTTBuy ELSE nSTTSell END / 100 AS nSTT,
           nTurn * nTransactionCharge / 100 AS nTrans,
           nTurn * nSEBIFee / 100 AS nSEBI,
           CASE WHEN bBuy THEN nTurn * nStampDuty / 100 ELSE 0 END AS nStamp,
           CASE WHEN bBuy THEN 0 ELSE nDPCharge END AS nDP,
           nTurn * nClearingCharge / 100 AS nClearing,
           nGST
    FROM leg_charges
), leg_totals AS (
    SELECT *, (nBrok + nTrans + nSEBI + nClearing) * nGST / 100 AS nGSTAmount FROM leg_amounts
)
SELECT sum(nTurn), sum(nBrok), sum(nSTT), sum(nTrans), sum(nSEBI), sum(nGSTAmount), sum(nStamp), sum(nDP),
       sum(nClearing), sum(nBrok + nSTT + nTrans + nSEBI + nGSTAmount + nStamp + nDP + nClearing)
FROM leg_totals
HAVING count(*) > 0
$$;
