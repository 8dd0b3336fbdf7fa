-- Schema of the UAT database (PostgreSQL). Names are unquoted, as the ServerCore's SQL writes them.

CREATE TABLE GROUPS (
    GROUP_ID            text PRIMARY KEY,
    GROUP_NAME          text NOT NULL,
    GROUP_TYPE          text NOT NULL
);

CREATE TABLE PRINTER (
    MAC_ADDRESS         text PRIMARY KEY,
    PRINTER_NAME        text,
    PRINTER_MODEL       text,
    PRINTER_IP          text,
    DOWNLOAD_STATUS     integer DEFAULT 0,
    CAN_DOWNLOAD        boolean DEFAULT false,
    LAST_JOB_DATE       timestamp,
    LAST_DOWNLOAD_DATE  timestamp
);

CREATE TABLE PRINTER_GROUP (
    GROUP_ID            text,
    MAC_ADDRESS         text,
    IS_MODEL_GROUP      boolean DEFAULT false,
    PRIMARY KEY (GROUP_ID, MAC_ADDRESS)
);

CREATE TABLE USERS (
    USER_NAME           text PRIMARY KEY
);

CREATE TABLE USER_GROUP (
    GROUP_ID            text,
    USER_NAME           text,
    PRIMARY KEY (GROUP_ID, USER_NAME)
);

CREATE TABLE JOB_ACC_TABLE (
    MAC_ADDRESS                 text,
    PRINTER_MODEL               text,
    CT_CONSU_NAME               text,
    JAT_PROTOCOL                text,
    USER_NAME                   text,
    JAT_FILE_NAME               text,
    JAT_JOB_NAME                text,
    JAT_HOST_NAME               text,
    JAT_SHEETS_PRINTED          integer DEFAULT 0,
    JAT_SIDES_PRINTED           integer DEFAULT 0,
    JAT_START_TIME              timestamp,
    JAT_END_TIME                timestamp,
    JAT_MEDIA_TYPE              text,
    JAT_CUSTOM_TYPE             text,
    JAT_MEDIA_SIZE              text,
    JAT_HI_CAP_CYAN_USED        double precision DEFAULT 0,
    JAT_HI_CAP_MAGENTA_USED     double precision DEFAULT 0,
    JAT_HI_CAP_YELLOW_USED      double precision DEFAULT 0,
    JAT_HI_CAP_BLACK_USED       double precision DEFAULT 0,
    JAT_HI_CAP_MAINT_KIT_USED   double precision DEFAULT 0,
    JAT_STD_CYAN_USED           double precision DEFAULT 0,
    JAT_STD_MAGENTA_USED        double precision DEFAULT 0,
    JAT_STD_YELLOW_USED         double precision DEFAULT 0,
    JAT_STD_BLACK_USED          double precision DEFAULT 0,
    JAT_STD_MAINT_KIT_USED      double precision DEFAULT 0,
    JAT_STAPLES_USED            double precision DEFAULT 0,
    JAT_MEDIA_COST              double precision DEFAULT 0,
    JAT_TOTAL_JOB_COST          double precision DEFAULT 0
);

CREATE TABLE COST_TABLE (
    PRINTER_MODEL       text,
    CT_CONSU_NAME       text,
    CT_CONSU_IS_MEDIA   boolean DEFAULT false,
    CT_BASEMEDIA_TYPE   text,
    CT_EFFECTIVE_DATE   timestamp,
    CT_QNTY             integer DEFAULT 0,
    CT_COST             double precision DEFAULT 0,
    PRIMARY KEY (PRINTER_MODEL, CT_CONSU_NAME)
);

CREATE TABLE CAPACITY_CONSTANT (
    PRINTER_MODEL       text,
    CC_CONSU_NAME       text,
    CT_CONSU_IS_MEDIA   boolean DEFAULT false,
    CC_CAPACITY         double precision DEFAULT 0,
    PRIMARY KEY (PRINTER_MODEL, CC_CONSU_NAME)
);

CREATE TABLE NON_CONSUMABLE_COST (
    MAC_ADDRESS         text,
    NC_COST_NAME        text,
    NC_COST             double precision DEFAULT 0,
    NC_INCURRED_DATE    timestamp
);

-- Access's DATEPART for the part the ServerCore asks for: 'w', the weekday, 1 = Sunday ... 7 = Saturday.
CREATE FUNCTION DATEPART(part text, value timestamp) RETURNS integer AS $$
    SELECT CASE WHEN part = 'w' THEN EXTRACT(DOW FROM value)::integer + 1 END;
$$ LANGUAGE SQL IMMUTABLE;
